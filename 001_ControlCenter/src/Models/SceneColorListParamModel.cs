/*
 * Holds a scene parameter's list of up to six colors as an observable collection and derives from
 * it the placeholder slots and visibilities used for display. The constructor clamps Min and Max
 * to 1..6 and clones the incoming colors. Every assignment goes through SetValue, which copies the
 * list into a fresh collection and hooks its change event. Each later change raises the base
 * value-changed notice and refreshes the derived properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ControlCenter.ViewModels;

namespace ControlCenter.Models
{
    public class SceneColorListParamModel : SceneBaseParamModel
    {
        protected override string ValuePropertyName { get; } = "Colors";

        public SceneColorListParamModel(SceneParameter sceneParam, ColorListParamValue param) : base(sceneParam)
        {
            if (Type != SceneParameterType.ColorList) throw new ArgumentException("Parameter is not of type ColorList");

            // A missing sceneParam falls back to the full range 1..6, and out-of-range bounds are
            // clamped into it.
            Min = Obvoto.BaseClasses.Common.Clamp(sceneParam?.Min ?? 1, 1, 6);
            Max = Obvoto.BaseClasses.Common.Clamp(sceneParam?.Max ?? 6, 1, 6);
            // Only the first six colors are kept, each cloned, so edits here do not touch the
            // param's own objects.
            Colors = new ObservableCollection<FavoriteColor>(param.Value.Take(6).Select(c => c.Clone<FavoriteColor>()));
        }

        /// <summary>
        /// Hides the base Min and Max with these clamped values.
        /// </summary>
        public new int Min { get; private set; }
        public new int Max { get; private set; }

        public ObservableCollection<FavoriteColor> Colors
        {
            get => (ObservableCollection<FavoriteColor>)Value;
            set => SetValue(value);
        }

        public override object Clone()
        {
            var clone = (SceneColorListParamModel)base.Clone();
            clone.Colors = new ObservableCollection<FavoriteColor>(Colors);
            return clone;
        }

        /// <summary>
        /// Collapsed exactly when EmptyColorSlots would hold no items, i.e. when Count is at least
        /// Max - 1.
        /// </summary>
        public Visibility EmptyColorSlotsVisibility => Colors.Count >= Max - 1 ? Visibility.Collapsed : Visibility.Visible;
        public Visibility PlusButtonVisibility => Colors.Count == Max ? Visibility.Collapsed : Visibility.Visible;
        public ObservableCollection<FavoriteColor> EmptyColorSlots
        {
            get
            {
                var ret = new ObservableCollection<FavoriteColor>();
                // Together with the colors and the plus button this fills Max positions. For
                // example, Max 6 and 3 colors give 2 placeholders.
                for (int i = 0; i < Max - Colors.Count - 1; i++) ret.Add(new FavoriteColor());
                return ret;
            }
        }

        private void OnColorsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs? e)
        {
            OnParamValueChanged();
            NotifyPropertyChanged("EmptyColorSlotsVisibility");
            NotifyPropertyChanged("PlusButtonVisibility");
            NotifyPropertyChanged("EmptyColorSlots");
        }

        public override object? GetValue()
        {
            // Returns a copy, so callers cannot change the observed collection.
            return new List<FavoriteColor>(Colors);
        }

        public override bool SetValue(object? value)
        {
            if (value is IList<FavoriteColor> list)
            {
                // Moves the handler from the old collection to the new one so that only the stored
                // collection raises notifications.
                if (Colors != null)
                {
                    Colors.CollectionChanged -= OnColorsCollectionChanged;
                }
                var coll = new ObservableCollection<FavoriteColor>(list);
                coll.CollectionChanged += OnColorsCollectionChanged;
                if (base.SetValue(coll))
                {
                    // Replacing the whole collection raises no CollectionChanged, so the derived
                    // properties are refreshed by hand here.
                    OnColorsCollectionChanged(null, null);
                    return true;
                }
            }
            return false;
        }
    }
}
