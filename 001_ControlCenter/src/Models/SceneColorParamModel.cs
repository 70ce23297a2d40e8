/*
 * Wraps a Color parameter for the UI, starting from a clone of the stored colour, or from
 * FavoriteColor.Default() when there is none.
 */
using System;

namespace ControlCenter.Models
{
    public class SceneColorParamModel : SceneBaseParamModel
    {
        protected override string ValuePropertyName { get; } = "Color";

        public SceneColorParamModel(SceneParameter sceneParam, ColorParamValue param) : base(sceneParam)
        {
            // A null sceneParam gives type Unknown, so it throws as well.
            if (Type != SceneParameterType.Color) throw new ArgumentException("Parameter is not of type Color");
            Color = param?.Value?.Clone<FavoriteColor>() ?? FavoriteColor.Default();
        }

        public FavoriteColor Color
        {
            get => (FavoriteColor)Value;
            set => SetValue(value);
        }
    }
}
