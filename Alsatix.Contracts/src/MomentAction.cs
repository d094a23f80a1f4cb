/*
 * Lists the actions on moments, including comments, likes and reports.
 */
namespace Alsatix.Contracts;

public enum MomentAction
{
    Publish,
    Delete,
    Like,
    Unlike,
    Comment,
    DeleteComment,
    Report
}
