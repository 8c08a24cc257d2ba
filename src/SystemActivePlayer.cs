/*
 * Drives the turn of the player entity that holds ActivePlayer. Entering waits 0.7 seconds, then
 * restores input, the timer and, on human turns, the tiles, flashes the player box and sets a hint
 * deadline. Each update counts the clock down, fires the hint, plays ticking near 5 seconds and
 * publishes PlayerOut when time runs out. Leaving either fades out a player whose time ran out or
 * records the turn length the CPU uses. Submitted words are echoed in the active player's speech
 * bubble.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using UniRx;
using UniRx.Triggers;
using DG.Tweening;

using TMPro;

public class SystemActivePlayer : EcsSystem<Player, ActivePlayer, CanvasGroup>
{
    /// <summary>
    /// Time.time when the current entity became active, read on exit to measure how long the turn
    /// lasted.
    /// </summary>
    private float timeStart;

    override public void OnSystemStart()
    {
        au.bus.Receive<DeactivatePlayers>().Subscribe(evt =>
        {
            // Only the first active entity loses ActivePlayer; with none active the event does
            // nothing.
            if(entities.Count > 0)
                entities.First().RemoveEcsComponent<ActivePlayer>();
        });

        au.bus.Receive<WordSubmitted>().Subscribe(evt =>
        {
            if(entities.Count == 0) return;
            GameObject entity = entities.First();
            Player player     = entity.GetComponent<Player>();
            // The bubble fades in now and starts fading out over 2 seconds after the 2-second
            // timer below fires.
            player.speechBubble.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);

            if(evt.isValid)
            {
                // Only valid words count towards wordsFound and totalLetters; an invalid word is
                // shown with " ???" appended.
                player.wordsFound++;
                player.totalLetters += evt.word.Length;
                player.speechBubbleText.text = evt.word.ToUpper();
            }
            else
            {
                player.speechBubbleText.text = evt.word.ToUpper() + " ???";
            }

            Observable.Timer(TimeSpan.FromSeconds(2)).Subscribe(_ =>
            {
                player.speechBubble.GetComponent<CanvasGroup>().DOFade(0, 2f);
            });
        });
    }

    public override void OnEntityEnter(GameObject entity)
    {
        Player       player = entity.GetComponent<Player>();
        timeStart = Time.time;

        Sequence playerFlash = DOTween.Sequence();
        float time = 0.2f;
        // The callback runs after 0.7 s, then the box blinks off and on three times at 0.2 s per
        // fade, 1.2 s in all.
        playerFlash
        .AppendInterval(0.7f)
        .AppendCallback(() =>
        {
            au.ui.EnableInput();
            // The timer is resumed only when no window is open.
            if(au.ui.openedWindow == null)
            {
                au.bus.Publish(new ResumeTimer());
            }
            if(!au.game.isCPUTurn)
            {
                au.bus.Publish(new EnableTiles());
            }

            player.transform.DOScale(Vector3.one * 1.1f, 0.3f).SetEase(Ease.InOutBack);
            au.sound.PlaySound("player_next");
        })
        .Append(player.playerBox.DOFade(0, time))
        .Append(player.playerBox.DOFade(1, time))
        .Append(player.playerBox.DOFade(0, time))
        .Append(player.playerBox.DOFade(1, time))
        .Append(player.playerBox.DOFade(0, time))
        .Append(player.playerBox.DOFade(1, time));

        // give a new hint for u
        player.hintTiming = player.currentSeconds - au.game.hintAfterSeconds;
    }

    public override void OnEntityExit(GameObject entity)
    {
        Player player = entity.GetComponent<Player>();
        // A player whose clock has run out shrinks to 0.4 scale and fades out over 2 seconds
        // instead of returning to the idle look.
        if(player.currentSeconds <= 0)
        {
            player.DOKill(true);
            entity.GetComponent<CanvasGroup>().DOFade(0, 2f).SetEase(Ease.OutExpo);
            player.transform.DOScale((Vector3.one * 0.4f), 2f).SetEase(Ease.OutExpo);
        }
        else
        {
            // The CPU system draws its next wait between this turn length and its own previous
            // wait.
            player.lastTurnTime = Time.time - timeStart;
            au.game.lastPlayerTurnTime = player.lastTurnTime;

            player.DOKill(true);
            player.playerBox.DOFade(0.2f, 0.3f).SetEase(Ease.OutBack);
            player.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack);
        }
    }

    override public void OnEntityUpdate(GameObject entity)
    {
        Player       player = entity.GetComponent<Player>();
        ActivePlayer active = entity.GetComponent<ActivePlayer>();

        // hint!!!
        if(player.hintTiming != 0 && player.currentSeconds < player.hintTiming)
        {
            // hintTiming is the clock value at which the hint is due, e.g. 25 s left with
            // hintAfterSeconds 10 gives 15; zeroing it allows one hint per turn.
            player.hintTiming = 0;
            Debug.Log("hint SHOW");
            player.hints++;
            au.bus.Publish(new HintEvent { highlight = false } );
        }

        // ticking sound
        if(player.currentSeconds > 5 && (player.currentSeconds - Time.deltaTime) < 5)
        {
            // This fires on the frame whose decrement below takes the clock from above 5 to below
            // it, e.g. 5.01 with a 0.02 frame.
            au.sound.PlaySound("ticking");
        }

        // decrease player turn time, if it is the active player entity
        if(active != null && !au.game.isPaused && player.currentSeconds >= 0)
        {
            // Counting stops while the game is paused or once the clock is negative.
            player.currentSeconds -= Time.deltaTime;
            // Bar width is the fraction of time left times barWidth, e.g. 15 of 60 seconds on a
            // 153-wide bar gives 38.25.
            player.timeBar.rectTransform.sizeDelta = new Vector2((player.currentSeconds / au.game.secondsPerLife) * player.barWidth, player.timeBar.rectTransform.rect.height);

            // This happens on the first negative frame only, because the guard above then stops
            // further decrements.
            if(player.currentSeconds < 0)
            {
                au.sound.PlaySound("player_die");
                au.bus.Publish(new PlayerOut { player = player });
            }
        }
    }
}
