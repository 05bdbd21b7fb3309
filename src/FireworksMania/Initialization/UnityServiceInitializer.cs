using System;
using Unity.Services.Analytics;
using Unity.Services.Core;
using UnityEngine;

namespace FireworksMania.Initialization
{
    public class UnityServiceInitializer : MonoBehaviour
    {
        private async void Start()
        {
            try
            {
                await UnityServices.InitializeAsync();
                // The consent check runs only after the services have initialized. Only
                // ConsentCheckException is caught, so other failures still leave this async
                // method.
                await AnalyticsService.Instance.CheckForRequiredConsents();
            }
            catch (ConsentCheckException e)
            {
                // Something went wrong and you may need to try again, see the exception message for details.
                Debug.LogException(e);
            }
        }
    }
}
