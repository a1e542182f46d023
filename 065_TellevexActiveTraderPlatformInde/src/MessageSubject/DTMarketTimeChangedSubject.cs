/*
 * Holds a DTMarketTimerStates value, set at construction and readable or replaceable through
 * TimerState.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject
{
    public class DTMarketTimeChangedSubject
    {
        BusinessObjects.DTMarketTimerStates _timerState;

        public BusinessObjects.DTMarketTimerStates TimerState
        {
            get { return _timerState; }
            set { _timerState = value; }
        }

        public DTMarketTimeChangedSubject(BusinessObjects.DTMarketTimerStates state)
        {
            _timerState = state;
        }
    }
}
