// Stand-in for Unity Gaming Services (core sign-in and analytics): initialization state, recorded analytics events, consents, opt-out.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState
    {
        Uninitialized,
        Initializing,
        Initialized
    }

    public static class UnityServices
    {
        static UnityServices()
        {
            Engine.Resetting += () => State = ServicesInitializationState.Uninitialized;
        }

        public static ServicesInitializationState State { get; private set; }

        /// <summary>
        /// Completes at once and goes straight to Initialized, without passing through Initializing
        /// or reaching any service.
        /// </summary>
        public static Task InitializeAsync()
        {
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Analytics
{
    public enum ConsentCheckExceptionReason
    {
        Unknown,
        NoInternetConnection,
        InvalidConsentFlow
    }

    public class ConsentCheckException : Exception
    {
        public ConsentCheckExceptionReason Reason { get; }

        public ConsentCheckException(string message, ConsentCheckExceptionReason reason = ConsentCheckExceptionReason.Unknown) : base(message)
        {
            Reason = reason;
        }
    }

    public interface IAnalyticsService
    {
        string PrivacyUrl { get; }
        void CustomData(string eventName, IDictionary<string, object> eventParams);
        Task<List<string>> CheckForRequiredConsents();
        void OptOut();
    }

    public static class AnalyticsService
    {
        public static readonly List<(string EventName, IDictionary<string, object> Parameters)> RecordedEvents = new List<(string, IDictionary<string, object>)>();
        public static bool OptedOut { get; private set; }
        public static string ConsentCheckFailure { get; set; }
        public static IAnalyticsService Instance { get; } = new Service();

        static AnalyticsService()
        {
            Engine.Resetting += () =>
            {
                RecordedEvents.Clear();
                OptedOut = false;
                ConsentCheckFailure = null;
            };
        }

        private class Service : IAnalyticsService
        {
            public string PrivacyUrl => "https://unity.com/legal/game-player-and-app-user-privacy-policy";

            public void CustomData(string eventName, IDictionary<string, object> eventParams)
            {
                if (!OptedOut)
                {
                    // Events are kept in RecordedEvents instead of being sent, and after OptOut
                    // they are dropped.
                    RecordedEvents.Add((eventName, eventParams));
                }
            }

            public Task<List<string>> CheckForRequiredConsents()
            {
                if (ConsentCheckFailure != null)
                {
                    // Fails only when the host has set ConsentCheckFailure, with that text and
                    // Reason Unknown; otherwise no consents are required.
                    return Task.FromException<List<string>>(new ConsentCheckException(ConsentCheckFailure));
                }
                return Task.FromResult(new List<string>());
            }

            public void OptOut()
            {
                OptedOut = true;
            }
        }
    }
}
