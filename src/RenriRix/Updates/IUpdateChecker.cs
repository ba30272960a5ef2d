/*
 * Declares a pluggable checker that attaches to one update service and detaches again.
 */
namespace RenriRix.Updates;

public interface IUpdateChecker
{
    string Description { get; }

    IUpdateService? Service { get; }

    void Register(IUpdateService service);

    void Unregister();
}
