namespace Obvoto.BaseClasses.FirmwareUpdate.Models
{
	/// <summary>
	/// States of a firmware update, walked by FirmwareUpdateViewModel. The second group names the
	/// same states in the words of programs whose accessory receives its firmware image in the
	/// prepare phase.
	/// </summary>
	public enum FirmwareUpdateState
	{
		Confirmation,
		ManualUpdateConfirmation,
		Preparing,
		PreparingCheckVersion,
		PreparingDoneWithSuccess,
		PreparingDoneWithError,
		Updating,
		UpdatingDoneWithSuccess,
		UpdatingDoneWithError,
		UpdatingDoneWithFailure,
		Rebooting,
		RebootingDoneWithSuccess,
		RebootingDoneWithError,
		Success,
		Error,
		UpToDate,
		Shutdown,

		TransferringFirmwareImage = Preparing,
		DataTransferFinished = PreparingDoneWithSuccess,
		FailedUpdateFilePathNotFound = PreparingDoneWithError,
		ApplyingFirmwareUpdate = Updating,
		SuccessfullyFinished = UpdatingDoneWithSuccess,
		Failed = UpdatingDoneWithError,
	}
}
