/*
 * Names the actions on a moment post and its comments.
 */
namespace Alsatix.Contracts;

public enum MomentAction
{
    Publish, Delete, Like, Unlike, Comment, DeleteComment, Report
}
