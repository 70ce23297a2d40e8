using System;
using System.Collections.Generic;
using System.Linq;

namespace ControlCenter.Models
{
    /// <summary>
    /// Works out the values of a pro scene for each LED of a strip: one light value per LED, each
    /// with <see cref="LightStripSceneProSchema.Steps"/> scene elements that the LED runs through
    /// in a loop. The scene's parameter values (else the schema's defaults) shape the effect:
    /// "colors" (colour list), "duration" (ms each step is shown), "transition_speed" (ms of the
    /// fade between steps), "tail" (LEDs behind a chase head) and "density" (percent of LEDs lit
    /// by a sparkle).
    /// </summary>
    public static class ProSceneGenerator
    {
        public static WiFiAccessoryLightsValues GenerateScene(LightStripSceneProSchema schema, LightStripScenePro scene, bool isOn, int brightness, int ledCount)
        {
            ledCount = Math.Max(ledCount, 1);
            var steps = Math.Max(schema.Steps, 1);
            var colors = GetValue(schema, scene, "colors") is List<FavoriteColor> list && list.Count > 0 ? list : [FavoriteColor.Default()];
            var durationMs = GetValue(schema, scene, "duration") as int? ?? 1000;
            var transitionMs = GetValue(schema, scene, "transition_speed") as int? ?? TransitionSpeedConverter.ToMilliseconds(TransitionSpeed.Medium);
            var tail = GetValue(schema, scene, "tail") as int? ?? 0;
            var density = GetValue(schema, scene, "density") as int? ?? 50;

            var values = new WiFiAccessoryLightsValue[ledCount];
            for (var led = 0; led < ledCount; led++)
            {
                var elements = new WiFiAccessoryLightsSceneElement[steps];
                for (var step = 0; step < steps; step++)
                {
                    var color = schema.Effect switch
                    {
                        ProSceneEffect.Chase => Chase(colors, led, step, steps, ledCount, tail, schema.Bounce),
                        ProSceneEffect.Sparkle => Sparkle(colors, led, step, density),
                        _ => Gradient(colors, (double)led / ledCount + (double)step / steps),
                    };
                    elements[step] = new WiFiAccessoryLightsSceneElement
                    {
                        Hue = color.Hue,
                        Saturation = color.Saturation,
                        Brightness = color.Brightness,
                        DurationMs = durationMs,
                        TransitionMs = transitionMs,
                    };
                }

                values[led] = new WiFiAccessoryLightsValue
                {
                    Id = scene.Id,
                    Name = scene.Name,
                    On = isOn ? 1 : 0,
                    Brightness = brightness,
                    NumberOfSceneElements = steps,
                    SceneElements = elements,
                };
            }

            return new WiFiAccessoryLightsValues { NumberOfLights = ledCount, Values = values };
        }

        private static object GetValue(LightStripSceneProSchema schema, LightStripScenePro scene, string name)
        {
            var value = scene.Parameters.FirstOrDefault(p => p.Name == name)
                ?? schema.Parameters.FirstOrDefault(p => p.Name == name)?.Default;
            return value?.GetValue();
        }

        /// <summary>
        /// The colour at a position of the colour list seen as a loop (0 and 1 both give the
        /// first colour), blended between its two neighbours; hue takes the shorter way round.
        /// </summary>
        private static FavoriteColor Gradient(List<FavoriteColor> colors, double position)
        {
            var scaled = (position - Math.Floor(position)) * colors.Count;
            var index = (int)Math.Floor(scaled) % colors.Count;
            var fraction = scaled - Math.Floor(scaled);
            var from = colors[index];
            var to = colors[(index + 1) % colors.Count];

            var hueDistance = to.Hue - from.Hue;
            if (hueDistance > 180) hueDistance -= 360;
            if (hueDistance < -180) hueDistance += 360;
            var hue = from.Hue + hueDistance * fraction;
            return new FavoriteColor
            {
                Hue = (int)Math.Round(hue + 360) % 360,
                Saturation = (int)Math.Round(from.Saturation + (to.Saturation - from.Saturation) * fraction),
                Brightness = (int)Math.Round(from.Brightness + (to.Brightness - from.Brightness) * fraction),
            };
        }

        /// <summary>
        /// The head runs over the strip in the next colour on each lap (with bounce: there and back); the
        /// LEDs of the tail behind it fade out, all others are dark.
        /// </summary>
        private static FavoriteColor Chase(List<FavoriteColor> colors, int led, int step, int steps, int ledCount, int tail, bool bounce)
        {
            int head;
            int lap;
            if (bounce && steps > 1)
            {
                // There and back in one loop: the head turns at the last LED.
                var half = (steps + 1) / 2;
                var phase = step < half ? step : steps - step;
                head = half > 1 ? phase * (ledCount - 1) / (half - 1) : 0;
                lap = step < half ? 0 : 1;
            }
            else
            {
                // One lap per colour in one loop.
                var position = step * ledCount * colors.Count / steps;
                head = position % ledCount;
                lap = position / ledCount;
            }

            var color = colors[lap % colors.Count];
            var behind = bounce && lap == 1 ? led - head : head - led;
            var level = behind == 0 ? 1.0 : behind > 0 && behind <= tail ? 1.0 - (double)behind / (tail + 1) : 0.0;
            return new FavoriteColor { Hue = color.Hue, Saturation = color.Saturation, Brightness = (int)Math.Round(color.Brightness * level) };
        }

        /// <summary>
        /// Whether an LED is lit in a step is fixed by the LED and the step, so the same scene
        /// always gives the same values; about density percent of the LEDs are lit.
        /// </summary>
        private static FavoriteColor Sparkle(List<FavoriteColor> colors, int led, int step, int density)
        {
            var hash = unchecked((uint)(led * 73856093) ^ (uint)(step * 19349663));
            hash = unchecked(hash * 2654435761u);
            var lit = (hash >> 8) % 100 < (uint)Math.Max(density, 0);
            var color = colors[(led + step) % colors.Count];
            return new FavoriteColor { Hue = color.Hue, Saturation = color.Saturation, Brightness = lit ? color.Brightness : 0 };
        }
    }
}
