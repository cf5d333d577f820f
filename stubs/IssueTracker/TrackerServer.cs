// Stand-in for the issue tracker server the user report screen posts to: listens on this machine only (written by the helper).
namespace IssueTracker
{
}
