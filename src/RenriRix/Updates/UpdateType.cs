/*
 * Classifies an update as major or minor, with the fixed values 0 and 1.
 */
namespace RenriRix.Updates;

public enum UpdateType
{
    Major = 0,

    Minor = 1
}
