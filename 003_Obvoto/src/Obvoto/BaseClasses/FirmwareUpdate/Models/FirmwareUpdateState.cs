namespace Obvoto.BaseClasses.FirmwareUpdate.Models
{
	/// <summary>
	/// States of a firmware update. The first group is walked by FirmwareUpdateViewModel; the
	/// second group is set by programs that report the accessory's own update steps.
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

		ApplyingFirmwareUpdate,
		TransferringFirmwareImage,
		DataTransferFinished,
		SuccessfullyFinished,
		Failed,
		FailedUpdateFilePathNotFound,
	}
}
