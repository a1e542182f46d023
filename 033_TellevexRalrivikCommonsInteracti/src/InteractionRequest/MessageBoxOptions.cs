/*
 * Defines the button combinations and icons a message box can use, each with an explicit integer
 * value.
 */
namespace Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest
{
	public enum MessageBoxButtons
	{
		OK = 1,
		OKCancel = 3,
		YesNoCancel = 98,
		YesNo = 96,
		AbortRetryIgnore = 28,
		RetryCancel = 10,
		Yes = 32,
		No = 64
	}
	public enum MessageBoxIcon
	{
		None = 0,
		Hand = 1,
		Stop = 2,
		Question = 3,
		Exclamation = 4,
		Asterisk = 5,
		Warning = 6,
		Error = 7,
		Information = 8
	}
}
