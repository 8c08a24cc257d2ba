/*
 * Runs the computer opponent's turn while its entity is both CPU and active. On entering, it
 * announces the CPU turn, disables tiles and picks a moment on the turn clock at which to act.
 * Each update checks that moment and publishes CPUAction once it passes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using UniRx;
using UniRx.Triggers;
using DG.Tweening;

using TMPro;

public class SystemActiveCPU : EcsSystem<Player, CPU, ActivePlayer>
{
    public override void OnEntityEnter(GameObject entity)
    {
        au.bus.Publish(new CPUTurnStarted());
        au.bus.Publish(new DisableTiles());

        CPU cpu      = entity.GetComponent<CPU>();
        Debug.Log("CPU turn start");

       // chose a random wait when player thinks of solving the word
       float chosenWait = Mathf.Clamp(UnityEngine.Random.Range(au.game.lastPlayerTurnTime, cpu.lastWait) - au.game.selectedOpponent.difficulty, 0, au.game.hintAfterSeconds);
       // The stored wait becomes one end of the next turn's random range; the human's last turn
       // length is the other end.
       cpu.lastWait  = chosenWait;
       Player player = entity.GetComponent<Player>();
       // The CPU acts once the countdown drops below this mark, e.g. 20 s left with a 3 s wait
       // gives 17.
       cpu.turnTiming = player.currentSeconds - chosenWait;
    }

    public override void OnEntityExit(GameObject entity)
    {
        au.bus.Publish(new CPUTurnEnded());
    }

    override public void OnEntityUpdate(GameObject entity)
    {
        CPU    cpu    = entity.GetComponent<CPU>();
        Player player = entity.GetComponent<Player>();
        // Zero means no pending action, so clearing it makes CPUAction fire only once per turn.
        if(cpu.turnTiming != 0 && player.currentSeconds < cpu.turnTiming)
        {
            cpu.turnTiming = 0;
            au.bus.Publish(new CPUAction());
        }
    }
}
