/*
 * Predicate delegate that returns true when an entry matches a member.
 */
namespace Assets.Code.Utils
{
    public delegate bool MatchFunction<EntryT, MemberT>(EntryT entry, MemberT member);
}
