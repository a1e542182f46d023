/*
 * Event payload carrying a single application lifecycle state, usable as TEvent with these
 * services.
 */
namespace Tellevex.Ralrivik.Commons.Reactive.Subjects
{
    public enum ApplicationStateType
    {
        StartService,
        StopService,
        Starting,
        Started,
        Exiting,
        Exited
    }

    public class ApplicationStateSubject
    {
        public ApplicationStateType ApplicationState { get; set; }
    }
}
