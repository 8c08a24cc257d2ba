/*
 * Manages all player entities across games, rounds and turns through bus events, keeping the list
 * ordered by name so turn order is stable. A new game resets wins and asks for a new round. A
 * shuffled theme resets each player's clock, look and time bar, and StartRound gives ActivePlayer
 * to a random player. PlayerOut either declares the one player with time left the winner or passes
 * the turn. NextPlayerTurn moves ActivePlayer to the next player by name who still has time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using UniRx;
using UniRx.Triggers;
using DG.Tweening;

using TMPro;

public class SystemPlayer : EcsSystem<Player, CanvasGroup>
{
    public override void OnSystemStart()
    {
        // sort entities by name
        entities = entities.OrderBy(ent => ent.name).ToList();
        au.bus.Receive<PrepareNewGame>().Subscribe(evt =>
        {
            // The list is sorted by name again after refreshing so that turn order follows names.
            RefreshEntities();
            entities = entities.OrderBy(ent => ent.name).ToList();
        
            foreach(GameObject entity in entities)
            {
                Player player = entity.GetComponent<Player>();
                player.wins = 0;
                player.starsContainer.GetComponent<Image>().sprite = player.starImages[0];
            }

            au.bus.Publish(new PrepareNewRound());
        });
        au.bus.Receive<ThemeShuffled>().Subscribe(evt =>
        {
            Debug.Log("new round!!!!");
            foreach(GameObject entity in entities)
            {
                Player player = entity.GetComponent<Player>();
                player.transform.localScale = Vector3.one;
                player.playerBox.DOFade(0.2f, 0);
                entity.GetComponent<CanvasGroup>().alpha = 1;
                player.currentSeconds = au.game.secondsPerLife;
                // The width is fixed at 153 here, while the active-player update scales from the
                // measured barWidth.
                player.timeBar.rectTransform.sizeDelta = new Vector2(153, player.timeBar.rectTransform.rect.height);
            }
        });

        au.bus.Receive<StartRound>().Subscribe(evt =>
        {
            // Random.Range with ints excludes the upper bound, so any index from 0 to Count-1 can
            // be chosen.
            entities[UnityEngine.Random.Range(0, entities.Count)].AddEcsComponent<ActivePlayer>();
        });

        au.bus.Receive<RewardForVideoAdEvent>().Subscribe(evt =>
        {
            if(evt.isSuccessful){
                // The reward goes to the first player without a CPU component, who gets 30
                // seconds; both branches close the window.
                GameObject player = entities.Find(ent => ent.GetComponent<CPU>() == null);
                player.GetComponent<Player>().currentSeconds = 30;
                au.ui.CloseWindow();
                au.bus.Publish(new HintEvent());
            }else{
                au.ui.CloseWindow();
            }
        });

        au.bus.Receive<PlayerOut>().Subscribe(evt =>
        {
            // Exactly one player with time left wins; with more, or none, the turn passes on.
            if(entities.Where(ent => ent.GetComponent<Player>().currentSeconds > 0).Count() == 1)
            {
                GameObject player = entities.Find(ent => ent.GetComponent<Player>().currentSeconds > 0);
                Debug.Log("winner: " + player.gameObject.name);
                au.bus.Publish(new PlayerWin { player = player.GetComponent<Player>() });
            }
            else
            {
                au.bus.Publish(new NextPlayerTurn());
            }
        });

        au.bus.Receive<NextPlayerTurn>().Subscribe(evt =>
        {
            GameObject active = entities.Find(ent => ent.GetComponent<ActivePlayer>() != null);

            if(active == null) return;

            // remove players with no time left, excpet the active player (will remove him after)
            List<GameObject> validPlayers = entities.Where(ent => ent.GetComponent<Player>().currentSeconds > 0).ToList();
            // An active player whose clock went negative is missing from validPlayers, so it is
            // added back and the list re-sorted to find its successor. At exactly 0 it is not
            // added back, IndexOf returns -1 and the first valid player gets the turn.
            bool activeOut = active.GetComponent<Player>().currentSeconds < 0;
            if(activeOut)
            {
                validPlayers.Add(active);
                validPlayers = validPlayers.OrderBy(ent => ent.name).ToList();
            }
            active.RemoveEcsComponent<ActivePlayer>();

            // give new turn to the next player
            GameObject next = validPlayers[(validPlayers.IndexOf(active) + 1) % validPlayers.Count];
            
            // With A, B and C in order and B active, C comes next; if C is active, the modulo
            // wraps the turn to A.
            next.AddEcsComponent<ActivePlayer>();
            Debug.Log("next: " + next.name);
            
        });
    }

    public override void OnEntityStart(GameObject entity)
    {
        Player player = entity.GetComponent<Player>();
        // This caches the bar's full width, which the active-player update treats as the length of
        // a full clock.
        player.barWidth = player.timeBar.rectTransform.rect.width;
    }
}
