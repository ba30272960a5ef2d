/*
 * Lists the states an update service reports, either idle or partway through a stage.
 */
namespace RenriRix.Updates;

public enum UpdateServiceStatus
{
    Idle,

    Checking,

    Downloading,

    Installing
}
