using ControlCenter.Configuration;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using static ControlCenter.EGWA_External_Controller;

namespace ControlCenter.ViewModels
{
    /// <summary>
    /// The named-pipe control: other programs write a line "1", "2" or "3" to the pipe
    /// egwa_control_pipe (EGWA_External_Controller) to maximize the main window, close the program,
    /// or switch every light off and close.
    /// </summary>
    public partial class MainViewModel
    {
        private EGWA_External_Controller externalController;

        /// <summary>
        /// The main window brings itself up, maximized.
        /// </summary>
        public event Action MaximizeRequested;

        /// <summary>
        /// The program closes.
        /// </summary>
        public event Action CloseRequested;

        public void StartExternalController()
        {
            if (externalController == null)
            {
                externalController = new EGWA_External_Controller();
                externalController.OnCommandReceived += op => _ = OnExternalCommandAsync(op);
            }
        }

        /// <summary>
        /// Carries out one pipe operation; the pipe's thread calls it.
        /// </summary>
        public async Task OnExternalCommandAsync(ControlOperation operation)
        {
            App.TraceLine(TraceLevel.Info, "Pipe command " + operation);
            switch (operation)
            {
                case ControlOperation.Maximize:
                    MaximizeRequested?.Invoke();
                    break;
                case ControlOperation.Close:
                    CloseRequested?.Invoke();
                    break;
                case ControlOperation.CloseAndTurnOffAllLights:
                    await SwitchAllLightsAsync(false, Origin.ExternalController);
                    CloseRequested?.Invoke();
                    break;
            }
        }
    }
}
