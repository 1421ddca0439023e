/*
 * Concrete ListView type used for friends lists; it adds no members of its own.
 */
using UnityEngine;

public class FriendsListView : ListView
{
}
