using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ControlCenter.Models;
using Nicenis.Windows;
using ControlCenter.Helper.Utils;
using ControlCenter.ViewModels;
using Obvoto.BaseClasses.Localization;
using Obvoto.BaseClasses.WPF;
using ControlCenter.Views;
using ControlCenter.WPF.Behaviors;

namespace ControlCenter.WPF.CustomControl
{
    /// <summary>
    /// SceneColorPopover.xaml の相互作用ロジック
    /// </summary>
    public partial class SceneColorPopover : UserControl
    {
        public static readonly DependencyProperty DeviceSettingsProperty =
            DependencyProperty.Register(nameof(DeviceSettings), typeof(DeviceSettingsViewModel), typeof(SceneColorPopover));

        public static readonly DependencyProperty InitialSceneColorProperty =
            DependencyProperty.Register(nameof(InitialSceneColor), typeof(FavoriteColor), typeof(SceneColorPopover), new PropertyMetadata(OnInitialSceneColorChanged));

        public static readonly DependencyProperty InitialSceneParamProperty =
            DependencyProperty.Register(nameof(InitialSceneParam), typeof(SceneBaseParamModel), typeof(SceneColorPopover), new PropertyMetadata(OnInitialSceneParamChanged));

        private static readonly DependencyProperty CurrentSceneEditBrightnessProperty =
            DependencyProperty.Register(nameof(CurrentSceneEditBrightness), typeof(int), typeof(SceneColorPopover), new PropertyMetadata(OnCurrentSceneEditBrightnessChanged));

        private static readonly DependencyProperty CurrentSceneEditColorProperty =
            DependencyProperty.Register(nameof(CurrentSceneEditColor), typeof(SolidColorBrush), typeof(SceneColorPopover), new PropertyMetadata(OnCurrentSceneEditColorChanged));

        /// <summary>
        /// Default -1 means no favourite is selected. The coerce callback serves as a hook that
        /// runs before the value changes.
        /// </summary>
        private static readonly DependencyProperty FavoriteColorIndexProperty =
            DependencyProperty.Register(nameof(FavoriteColorIndex), typeof(int), typeof(SceneColorPopover), new PropertyMetadata(-1, null, BeforeFavoriteColorIndexChanged));

        private static readonly DependencyProperty RearrangeFavoriteColorsCommandProperty =
            DependencyProperty.Register(nameof(RearrangeFavoriteColorsCommand), typeof(ICommand), typeof(SceneColorPopover));

        public DeviceSettingsViewModel DeviceSettings
        {
            get => (DeviceSettingsViewModel)GetValue(DeviceSettingsProperty);
            set => SetValue(DeviceSettingsProperty, value);
        }

        public FavoriteColor InitialSceneColor
        {
            get => (FavoriteColor)GetValue(InitialSceneColorProperty);
            set => SetValue(InitialSceneColorProperty, value);
        }


        /// <summary>
        /// The edited colour is found by reference in the current colour list, so an equal copy
        /// does not match. InitialSceneParam must be set first, or nothing is loaded.
        /// </summary>
        private static void OnInitialSceneColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SceneColorPopover popover && popover.InitialSceneColor != null)
            {
                if (popover.InitialSceneParam is SceneColorListParamModel lightSceneColorListParamModel)
                {
                    for(var i = 0; i < lightSceneColorListParamModel.Colors.Count; i++)
                    {
                        if(ReferenceEquals(lightSceneColorListParamModel.Colors[i], popover.InitialSceneColor))
                        {
                            // The index is stored before the editors are set, because each setter
                            // can run UpdateColor, which writes back into the list at this index.
                            popover._sceneColorIndex = i;
                            popover.CurrentSceneEditBrightness = popover.InitialSceneColor.Brightness;
                            popover.CurrentSceneEditColor = popover.InitialSceneColor.ToBrush();
                            break;
                        }

                    }
                }
            }
        }

        public SceneBaseParamModel InitialSceneParam
        {
            get => (SceneBaseParamModel)GetValue(InitialSceneParamProperty);
            set => SetValue(InitialSceneParamProperty, value);
        }

        /// <summary>
        /// -1 means no list entry is being edited, and UpdateColor then leaves a colour list
        /// untouched.
        /// </summary>
        private int _sceneColorIndex = -1;

        /// <summary>
        /// Only a single-colour parameter loads the editors here. A colour list waits for
        /// InitialSceneColor to pick its entry.
        /// </summary>
        private static void OnInitialSceneParamChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SceneColorPopover popover)
            {
                if (popover.InitialSceneParam is SceneColorParamModel lightStripColorModel)
                {
                    popover._sceneColorIndex = -1;
                    popover.CurrentSceneEditBrightness = lightStripColorModel.Color.Brightness;
                    popover.CurrentSceneEditColor = lightStripColorModel.Color.ToBrush();
                }
            }
        }

        private int CurrentSceneEditBrightness
        {
            get => (int)GetValue(CurrentSceneEditBrightnessProperty);
            set => SetValue(CurrentSceneEditBrightnessProperty, value);
        }

        private static void OnCurrentSceneEditBrightnessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SceneColorPopover popover && e.OldValue != e.NewValue)
            {
                popover.UpdateColor();
            }
        }

        private SolidColorBrush CurrentSceneEditColor
        {
            get => (SolidColorBrush)GetValue(CurrentSceneEditColorProperty);
            set => SetValue(CurrentSceneEditColorProperty, value);
        }

        private static void OnCurrentSceneEditColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SceneColorPopover popover)
            {
                if (e.NewValue is SolidColorBrush newBrush)
                {
                    var newColor = newBrush.Color;
                    var oldBrush = e.OldValue as SolidColorBrush;
                    // Colours are compared rather than brush instances, so a new brush with the
                    // same colour writes nothing back. A null old brush always counts as a change.
                    if (!newColor.Equals(oldBrush?.Color))
                    {
                        popover.UpdateColor();
                    }
                }
            }
        }

        private int FavoriteColorIndex
        {
            get => (int)GetValue(FavoriteColorIndexProperty);
            set => SetValue(FavoriteColorIndexProperty, value);
        }

        private static object BeforeFavoriteColorIndexChanged(DependencyObject d, object newValue)
        {
            if (d is SceneColorPopover popover)
            {
                if (newValue is int i)
                {
                    if (i >= 0)
                    {
                        // The index must lie within FavoriteColors. Only the favourite's colour is
                        // loaded; the slider brightness stays as it is.
                        var fc = popover.DeviceSettings.Device.Lights.SceneManager.FavoriteColors[i];
                        popover.CurrentSceneEditColor = fc.ToBrush();
                    }
                }
            }

            return newValue;
        }

        private ICommand RearrangeFavoriteColorsCommand
        {
            get => (ICommand)GetValue(RearrangeFavoriteColorsCommandProperty);
            set => SetValue(RearrangeFavoriteColorsCommandProperty, value);
        }

        /// <summary>
        /// Indices arrive as (dragged, target) from DragAndDropListBox.
        /// </summary>
        private void OnRearrangeFavoriteColors((int, int) indices)
        {
            var (sourceIndex, targetIndex) = indices;
            DeviceSettings.Device.Lights.SceneManager.RearrangeFavoriteColor(sourceIndex, targetIndex);
        }

        public SceneColorPopover()
        {
            InitializeComponent();

            // The command is assigned after InitializeComponent. The ElementName binding in the
            // list picks it up when this property changes.
            RearrangeFavoriteColorsCommand = new RelayCommand<(int, int)>(OnRearrangeFavoriteColors);

            // The white field shows the range that TemperatureSelectionBehavior picks from.
            const double min = TemperatureSelectionBehavior.MinimumKelvin, max = TemperatureSelectionBehavior.MaximumKelvin;
            for (var i = 0; i <= 8; i++)
            {
                TemperatureGradient.GradientStops.Add(new GradientStop(ControlCenterExtensions.ColorFromKelvin(min + i * (max - min) / 8), i / 8.0));
            }
        }

        /// <summary>
        /// Any edit clears the favourite selection, since the edited colour may no longer match a
        /// saved one. The scene parameter model is changed in place.
        /// </summary>
        private void UpdateColor()
        {
            if(CurrentSceneEditColor is { })
            {
                FavoriteColorIndex = -1;
                var favoriteColor = CurrentSceneEditColor.ToFavoriteColor(CurrentSceneEditBrightness);
                if (InitialSceneParam is SceneColorParamModel colorParam)
                {
                    colorParam.Color = favoriteColor;
                }
                else if (InitialSceneParam is SceneColorListParamModel colorListParam)
                {
                    if (_sceneColorIndex >= 0)
                    {
                        colorListParam.Colors[_sceneColorIndex] = favoriteColor;
                    }
                }
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FavoritesText.Text = Loc.GetString("DeviceSettingsFavorites");
            // RGB mode is selected on every load, so the colour gradient is shown first and the
            // temperature gradient stays hidden.
            RgbSettingsSelector.IsChecked = true;
        }

        #region Drag&Drop

        /// <summary>
        /// This is the nearest PopoverWindow among the visual ancestors. When there is none, the
        /// calls below are skipped.
        /// </summary>
        private PopoverWindow? GetPopoverWindow()
        {
            return this
                .VisualAncestors()
                .OfType<PopoverWindow>()
                .FirstOrDefault();
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            GetPopoverWindow()?.AllowPopoverClosing();
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            GetPopoverWindow()?.AllowPopoverClosing();
        }

        /// <summary>
        /// A press keeps the popover open. A release or a drop allows it to close again.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            GetPopoverWindow()?.StopPopoverFromClosing();
        }
        #endregion

        #region Favorites
        private void OnDeleteFavoriteButtonClick(object sender, RoutedEventArgs e)
        {
            if(sender is Button btn && btn.DataContext is FavoriteColor fc)
            {
                DeviceSettings.Device.Lights.SceneManager.DeleteFavoriteColor(fc);

            }
        }

        private void OnAddFavoriteButtonClick(object sender, RoutedEventArgs e)
        {
            var fc = CurrentSceneEditColor.ToFavoriteColor(CurrentSceneEditBrightness);

            DeviceSettings.Device.Lights.SceneManager.AddFavoriteColor(fc);

            // The new instance is looked up by index, and selecting it runs the coerce hook. If
            // the list does not hold fc after adding, IndexOf gives -1 and nothing is selected.
            FavoriteColorIndex = DeviceSettings.Device.Lights.SceneManager.FavoriteColors.IndexOf(fc);
        }
        #endregion
    }
}
