/*
 * Drives FirmwareUpdateViewModel through a full update cycle and through a cycle whose prepare
 * step fails, and reads the version and build from a firmware file header built in memory.
 * RecordStates collects each FirmwareUpdateState change from PropertyChanged, so the tests can
 * assert the exact order of states. FirmwareUpdateViewModel_Test supplies a device on which every
 * step succeeds. FailingPrepareViewModel fails in prepare and throws if execute is ever reached.
 * The tests also check the buttons, the progress and the final text.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Obvoto.BaseClasses.FirmwareUpdate.Models;
using Obvoto.BaseClasses.FirmwareUpdate.ViewModels;
using Xunit;

namespace BaseClasses.Tests
{
	public class FirmwareUpdateViewModelTests
	{
		/// <summary>
		/// Each add takes a lock on the list, so handlers raised on different threads don't
		/// interleave their writes.
		/// </summary>
		private static List<FirmwareUpdateState> RecordStates(FirmwareUpdateViewModel viewModel)
		{
			var states = new List<FirmwareUpdateState>();
			viewModel.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == "FirmwareUpdateState")
					lock (states) states.Add(viewModel.FirmwareUpdateState);
			};
			return states;
		}

		[Fact]
		public void UpdateCycle_WalksPrepareUpdateRebootToSuccess()
		{
			string file = Path.GetTempFileName();
			try
			{
				var viewModel = new FirmwareUpdateViewModel_Test(file);
				Assert.Equal(FirmwareUpdateState.Confirmation, viewModel.FirmwareUpdateState);
				Assert.True(viewModel.ShowUpdateCancelButton);
				Assert.False(viewModel.ShowProgressBar);
				var states = RecordStates(viewModel);
				bool updatingShowedProgress = false;
				// Records the layout at the moment Updating is entered, whether the progress bar
				// shows and the buttons are hidden; a check made after the cycle would only see
				// the layout of the later states.
				viewModel.PropertyChanged += (sender, e) =>
				{
					if (e.PropertyName == "FirmwareUpdateState" && viewModel.FirmwareUpdateState == FirmwareUpdateState.Updating)
						updatingShowedProgress = viewModel.ShowProgressBar && !viewModel.ShowButtons;
				};

				Assert.True(viewModel.RunFirmwareUpdateCycle(CancellationToken.None));

				Assert.Equal(new[] {
					FirmwareUpdateState.PreparingCheckVersion, FirmwareUpdateState.PreparingDoneWithSuccess,
					FirmwareUpdateState.Updating, FirmwareUpdateState.UpdatingDoneWithSuccess,
					FirmwareUpdateState.Rebooting, FirmwareUpdateState.Success }, states.ToArray());
				Assert.True(updatingShowedProgress);
				Assert.Equal(100, viewModel.FirmwareUpdateProgressPercent);
				Assert.True(viewModel.ShowOkButton);
				Assert.Equal("D12345 was updated to firmware 1.0.1.0 (build 1).", viewModel.StringText);
			}
			finally
			{
				File.Delete(file);
			}
		}

		/// <summary>A device whose prepare step fails at once, as on a missing file or low battery.</summary>
		private class FailingPrepareViewModel : FirmwareUpdateViewModel
		{
			public FailingPrepareViewModel() : base(new Device { DisplayName = "Light" }, new FirmwareInfo("1.0.0", 1), new FirmwareInfo("1.0.1", 2), "missing.bin")
			{
			}

			public override bool RequiresReboot => true;

			/// <summary>
			/// Sets a failure state itself and returns false; the test expects the cycle to end in
			/// Error without reaching ExecuteFirmwareUpdate.
			/// </summary>
			public override bool PrepareFirmwareUpdate()
			{
				FirmwareUpdateState = FirmwareUpdateState.FailedUpdateFilePathNotFound;
				return false;
			}

			/// <summary>
			/// Throws so that the test fails if the cycle goes on to execute after the failed
			/// prepare.
			/// </summary>
			public override bool ExecuteFirmwareUpdate() => throw new System.InvalidOperationException("must not run after a failed prepare");

			public override bool IsDeviceAvailableAgain() => true;
		}

		[Fact]
		public void InitAndCycle_MissingFileAndFailedPrepare_EndInError()
		{
			var viewModel = new FailingPrepareViewModel();
			viewModel.Init();
			Assert.Equal(FirmwareUpdateState.Error, viewModel.FirmwareUpdateState);

			// Runs on a pool thread with a five-second wait, so a cycle that never ends fails the
			// test instead of hanging it.
			var cycle = System.Threading.Tasks.Task.Run(() => viewModel.RunFirmwareUpdateCycle(CancellationToken.None));
			Assert.True(cycle.Wait(5000), "the cycle must end when prepare fails before it enters Preparing");
			Assert.False(cycle.Result);
			Assert.Equal(FirmwareUpdateState.Error, viewModel.FirmwareUpdateState);
			Assert.Equal("The firmware update of Light failed. Please try again.", viewModel.StringText);
		}
	}

	public class FirmwareFileTests
	{
		[Fact]
		public void GetFirmwareVersionFromFile_ReadsTheHeader_RejectsOtherFiles()
		{
			// Writes the header to a temporary file; the parsed version and build are compared
			// with the values this layout must give.
			var header = new List<byte> { 0xCE, 0x00, 0x01, 0x00 };
			var name = new byte[41];
			System.Text.Encoding.ASCII.GetBytes("Main Firmware").CopyTo(name, 0);
			header.AddRange(name);
			header.Add(0);
			header.AddRange(new byte[] { 1, 0, 2, 0, 3, 0, 0x04, 0x01 });
			string file = Path.GetTempFileName();
			try
			{
				File.WriteAllBytes(file, header.ToArray());
				Assert.True(Firmware.GetFirmwareVersionFromFile(file, out string version, out int build, true));
				Assert.Equal("1.2.3", version);
				Assert.Equal(260, build);

				// Changing only the first byte gets the file rejected, and a path that does not
				// exist also returns false.
				header[0] = 0xCF;
				File.WriteAllBytes(file, header.ToArray());
				Assert.False(Firmware.GetFirmwareVersionFromFile(file, out version, out build, true));
				Assert.False(Firmware.GetFirmwareVersionFromFile(file + ".missing", out version, out build, true));
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
