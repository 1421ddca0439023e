using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fixed values of the game: animator parameters, material properties, sizes and time limits.
/// </summary>
public static class GameConstants
{
    // Animator parameters
    public static readonly int Anim_Animate = Animator.StringToHash("Animate");
    public static readonly int Anim_Selected = Animator.StringToHash("Selected");
    public static readonly int Anim_LongPressed = Animator.StringToHash("LongPressed");

    // Material properties
    public const string Material_Range = "_Range";

    // Grid: 4 by 4 tiles, tile colours 1 to 3
    public const int GridWidth = 4;
    public const int GridSize = 16;
    public const int TileColorsCount = 3;

    // Turn numbers go by 3 a round: 1 to 3 in round 0, ... 13 to 15 in round 4
    public const int TurnsPerRound = 3;

    // Wordukens: four slots on a rack; -1 marks a slot or position not in use
    public const int WordukenMaxCount = 4;
    public const int WordukenNotUsedIndex = -1;
    public const int UnknowPosition = -1;
    public const SelectionState SelectionState_None = SelectionState.NoSelection;

    // Time limits
    public static readonly TimeSpan RoundTimeout = TimeSpan.FromDays(2);
    public static readonly TimeSpan MatchmakingTimeout = TimeSpan.FromDays(1);
    public static readonly TimeSpan AvatarLifeTime = TimeSpan.FromDays(1);
    public const float LongPressDuration = 0.6f;

    public static readonly List<string> FacebookPermissions = new List<string> { "public_profile", "email", "user_friends" };
}
