/*
 * Asks AiSceneClient for a colour palette that fits the typed prompt and writes it into the
 * scene's first colour-list parameter, keeping the heaviest colours first. The window holds one
 * cancellation source for its whole life, and every request uses it. The Generate button is off
 * while a request runs. When the window closes, the source is cancelled, which ends any pending
 * request and keeps the button off for good. Failures of the four caught kinds are traced and
 * shown in ResultText, but only while the window is still open.
 */
using ControlCenter.Helper;
using ControlCenter.Models;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ControlCenter.Views
{
    /// <summary>
    /// Asks the AI scene service (AiSceneClient) for a palette that fits a prompt and puts its
    /// colours, the heaviest first, into the scene's colour list.
    /// </summary>
    public partial class AiSceneGeneratorWindow : Window
    {
        private readonly LightStripSceneModel _scene;
        /// <summary>
        /// Never reset once cancelled, so after OnClosed no further request can run with it.
        /// </summary>
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public AiSceneGeneratorWindow(Window owner, LightStripSceneModel scene)
        {
            InitializeComponent();
            Owner = owner;
            _scene = scene;
            Title = scene?.Name ?? Title;
            // Only a scene with a colour list can take a palette.
            GenerateButton.IsEnabled = ColorList != null;
        }

        /// <summary>
        /// Looked up again on each read. It is null when there is no scene or the scene has no
        /// colour-list parameter.
        /// </summary>
        private SceneColorListParamModel ColorList => _scene?.Parameters.OfType<SceneColorListParamModel>().FirstOrDefault();

        private async void OnGenerateClick(object sender, RoutedEventArgs e)
        {
            var colorList = ColorList;
            // A missing list or a blank prompt does nothing and shows no message.
            if (colorList == null || string.IsNullOrWhiteSpace(PromptBox.Text))
            {
                return;
            }

            // Off during the request, so a second click cannot start another request alongside it.
            GenerateButton.IsEnabled = false;
            ResultText.Text = string.Empty;
            try
            {
                // A new client is made for each click and disposed when the try block ends.
                using var client = new AiSceneClient(new HttpClient());
                var suggestion = await client.SendRequest(PromptBox.Text, colorList.Max, _cancellation.Token);
                var palette = suggestion?.Palette?.Colors ?? throw new InvalidOperationException("The answer holds no palette.");
                // For example, weights 0.5, 0.3 and 0.2 with Max 2 keep the first two colours, in
                // that order.
                var colors = palette
                    .OrderByDescending(c => c.Weight)
                    .Take(colorList.Max)
                    .Select(c => FavoriteColor.FromHex(c.Color))
                    .ToList();
                // Checked after the cut to Max, so a palette that has too few colours is rejected
                // and the old colours stay.
                if (colors.Count < colorList.Min)
                {
                    throw new InvalidOperationException($"The palette has {colors.Count} colours, the scene needs {colorList.Min}.");
                }
                // A new collection replaces the old one rather than changing it in place.
                colorList.Colors = new ObservableCollection<FavoriteColor>(colors);
                ResultText.Text = suggestion.Palette.Explanation ?? string.Empty;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is InvalidOperationException || ex is FormatException)
            {
                App.TraceLine(TraceLevel.Warning, "AI scene request failed: " + ex.Message);
                // Once the window has closed, the message is traced but not written to the window.
                if (!_cancellation.IsCancellationRequested)
                {
                    ResultText.Text = ex.Message;
                }
            }
            finally
            {
                // Turned back on only while the window is still open.
                GenerateButton.IsEnabled = !_cancellation.IsCancellationRequested;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            _cancellation.Cancel();
            base.OnClosed(e);
        }
    }
}
