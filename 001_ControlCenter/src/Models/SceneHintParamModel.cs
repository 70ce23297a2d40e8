/*
 * Wraps a scene parameter of type Hint and adds only a type check, which throws for any other
 * type.
 */
using System;

namespace ControlCenter.Models
{
    public class SceneHintParamModel : SceneBaseParamModel
    {
        protected override string ValuePropertyName { get; } = "Value";

        public SceneHintParamModel(SceneParameter sceneParam) : base(sceneParam)
        {
            if (Type != SceneParameterType.Hint) throw new ArgumentException("Parameter is not of type Hint");
        }
    }
}
