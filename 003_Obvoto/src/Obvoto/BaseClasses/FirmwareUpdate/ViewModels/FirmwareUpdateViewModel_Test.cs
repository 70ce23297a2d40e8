/*
 * Simulated firmware update that fakes a device, its installed firmware and an available update.
 * It then walks through the prepare, update and reboot states, sleeping instead of doing device
 * work. With hasUpdateExecuted false, the update reports success.
 */
using System;
using Obvoto.BaseClasses.FirmwareUpdate.Models;

namespace Obvoto.BaseClasses.FirmwareUpdate.ViewModels
{
	public class FirmwareUpdateViewModel_Test : FirmwareUpdateViewModel
	{
		/// <summary>
		/// The base gets nulls for its first three arguments, and the fake device data is then set
		/// on the inherited members.
		/// </summary>
		public FirmwareUpdateViewModel_Test(string inFilePath, bool inAutoStartFirmwareUpdate = false) : base(null, null, null, inFilePath, inAutoStartFirmwareUpdate)
		{
			Device.device = new Device()
			{
				DisplayName = "D12345"
				,DeviceID = "123"
			};
			Device.fwInfoDevice = new FirmwareInfo("1.0.0.0", 0);
			fwInfoUpdate = new FirmwareInfo("1.0.1.0", 1);
		}
		
		public override bool RequiresReboot => true;
		
		private bool hasUpdateExecuted = false;
		
		public override bool PrepareFirmwareUpdate()
		{
			System.Threading.Thread.Sleep(500);
			FirmwareUpdateState = FirmwareUpdateState.PreparingCheckVersion;
			System.Threading.Thread.Sleep(1000);
			FirmwareUpdateState = FirmwareUpdateState.PreparingDoneWithSuccess;

			return true;
		}
		
		public override bool ExecuteFirmwareUpdate()
		{
			FirmwareUpdateProgressPercent = 0;
			FirmwareUpdateState = FirmwareUpdateState.Updating;

			// 50 steps of 2 percent at 50 ms each reach 100 percent after about 2.5 seconds.
			for(int step = 0; step < 50; step++) {
				System.Threading.Thread.Sleep(50);
				FirmwareUpdateProgressPercent += 2;
				if(hasUpdateExecuted)
					break;
			}
			
			lastUpdateExecution = DateTime.Now;
				
			if(!hasUpdateExecuted) {
				// finalize progress bar
				FirmwareUpdateProgressPercent = 100;
				System.Threading.Thread.Sleep(500);	
			}
						
			var updateSuccess = !hasUpdateExecuted;
			
			FirmwareUpdateState = updateSuccess ? FirmwareUpdateState.UpdatingDoneWithSuccess : FirmwareUpdateState.UpdatingDoneWithFailure;
			return updateSuccess;
		}
		
		DateTime lastUpdateExecution;
		
		/// <summary>
		/// The device counts as back once more than 2 seconds have passed since the simulated
		/// update finished.
		/// </summary>
		public override bool IsDeviceAvailableAgain()
		{
			return (DateTime.Now - lastUpdateExecution) > new TimeSpan(0,0,2);
		}
	}
}
