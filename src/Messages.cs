using UnityEngine;

public class SingleStartedEvent
{
}

public class HotseatStartedEvent
{
}

public class AddTimeToActivePlayer
{
}

public class ReduceTimeOfActivePlayer
{
}



/// <summary>
/// Index of the chosen theme.
/// </summary>
public class ThemeShuffled
{
    public int index;
}

public class HintEvent
{
    public bool highlight;
}

public class WordSubmitted
{
    public string word;
    /// <summary>
    /// Defaults to true, so a sender must set it to false explicitly for a rejected word.
    /// </summary>
    public bool isValid = true;
}

public class NextPlayerTurn
{
}

// Resets stats and starts new game
public class PrepareNewGame
{
}

// Prepares a new round
public class PrepareNewRound
{
}

// Starts a round after preparation
public class StartRound
{
}

// Deactivate all player in the current round
public class DeactivatePlayers
{
}

public class SelectionStarted
{
}

public class SelectionEnded
{
}

public class PauseTimer
{
}

public class ResumeTimer
{
}

public class DisableTiles
{
}

public class EnableTiles
{
}

/// <summary>
/// Carries the player that left the round.
/// </summary>
public class PlayerOut
{
    public Player player;
}

/// <summary>
/// Carries the player that won.
/// </summary>
public class PlayerWin
{
    public Player player;
}

public class CPUTurnStarted
{
}

public class CPUTurnEnded
{
}

public class CPUAction
{
}
