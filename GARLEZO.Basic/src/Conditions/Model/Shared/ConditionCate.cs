/*
 * Picks Or or And; Or is zero, so a default value means Or.
 */
namespace Conditions.Model.Shared
{
    public enum ConditionCate
    {
        Or,
        And
    }
}
