/*
 * Relays the Enviro day and night state to the game's Messenger as MessengerEventDayNightChanged,
 * where true means day and false means night. Start subscribes to EnviroManager's day and night
 * events and broadcasts the current state once. Each completed scene load runs the same Refresh,
 * so listeners get the state again after a load. OnDestroy removes both the Enviro and the
 * Messenger subscriptions.
 */
using Enviro;
using FireworksMania.Core.Messaging;
using UnityEngine;

namespace FireworksMania
{
    //This file exists beacause we don't want to put reference to Enviro DLL
    // into FireworksMania.Core which could ripple up
    public class EnviroMessageBroadcaster : MonoBehaviour
    {
        private void Awake()
        {
            // Registered in Awake, before Start runs, so a scene-load completion is handled even
            // when EnviroManager was absent at Start.
            Messenger.AddListener<MessengerEventLoadSceneCompleted>(OnLoadSceneCompleted);
        }

        private void Start()
        {
            if (EnviroManager.instance != null)
            {
                EnviroManager.instance.OnDayTime += Instance_OnDayTime;
                EnviroManager.instance.OnNightTime += Instance_OnNightTime;
                // Sends the current state once, so listeners do not have to wait for the next day
                // or night event.
                Refresh();
            }
        }

        private void OnDestroy()
        {
            if (EnviroManager.instance != null)
            {
                EnviroManager.instance.OnDayTime -= Instance_OnDayTime;
                EnviroManager.instance.OnNightTime -= Instance_OnNightTime;
            }
            Messenger.RemoveListener<MessengerEventLoadSceneCompleted>(OnLoadSceneCompleted);
        }

        private void Refresh()
        {
            if (EnviroManager.instance != null)
            {
                // isNight picks which handler runs; any other state counts as day, so the
                // broadcast carries true.
                if (EnviroManager.instance.isNight)
                {
                    Instance_OnNightTime();
                }
                else
                {
                    Instance_OnDayTime();
                }
            }
        }

        private void OnLoadSceneCompleted(MessengerEventLoadSceneCompleted arg)
        {
            Refresh();
        }

        private void Instance_OnNightTime()
        {
            Messenger.Broadcast(new MessengerEventDayNightChanged(false));
        }

        private void Instance_OnDayTime()
        {
            Messenger.Broadcast(new MessengerEventDayNightChanged(true));
        }
    }
}
