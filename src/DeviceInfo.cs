/*
 * Reports screen density and network reachability. IsConnectedToInternet and the
 * CheckInternetConnection coroutine both classify the first active non-loopback network interface
 * and store the result in the shared currentInternetStatus. The coroutine also catches a failing
 * lookup and gives the status and error to a callback one frame later.
 */
using System;
using System.Collections;
using System.Net.NetworkInformation;
using UnityEngine;

public static class DeviceInfo
{
    public enum InternetStatus
    {
        Unknown,
        NotReachable,
        InternetByWiFi,
        InternetByCellular
    }

    /// <summary>
    /// Screen.dpi at or above this counts as high density; a reported 320 qualifies, a reported 0
    /// does not.
    /// </summary>
    private const float HIGH_DPI = 300f;

    public static InternetStatus currentInternetStatus = InternetStatus.Unknown;

    // set while the device is waking up from sleep (the connection may drop then)
    public static bool deviceWakeupFromSleep { get; set; }

    public static bool IsHighDPI()
    {
        return Screen.dpi >= HIGH_DPI;
    }

    public static bool NeedIncreaseUiSize()
    {
        return IsHighDPI() && ApplicationWrapper.IsSmallScreen;
    }

    public static bool IsConnectedToInternet()
    {
        currentInternetStatus = GetInternetStatus();
        return currentInternetStatus == InternetStatus.InternetByWiFi || currentInternetStatus == InternetStatus.InternetByCellular;
    }

    /// <summary>
    /// The status is taken and stored at once. The callback gets it after one yielded frame, with
    /// error null on success or the exception message when the lookup threw.
    /// </summary>
    public static IEnumerator CheckInternetConnection(Action<InternetStatus, string> callback)
    {
        string error = null;
        InternetStatus status;
        try
        {
            status = GetInternetStatus();
        }
        catch (Exception e)
        {
            status = InternetStatus.Unknown;
            error = e.Message;
        }
        currentInternetStatus = status;

        yield return null;

        if (callback != null)
        {
            callback(status, error);
        }
    }

    /// <summary>
    /// Only the first interface that is up and not loopback decides. Wireless WAN types count as
    /// cellular, and every other type, Ethernet included, counts as WiFi. With no such interface
    /// the result is NotReachable.
    /// </summary>
    private static InternetStatus GetInternetStatus()
    {
        foreach (NetworkInterface network in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (network.OperationalStatus != OperationalStatus.Up || network.NetworkInterfaceType == NetworkInterfaceType.Loopback)
            {
                continue;
            }

            switch (network.NetworkInterfaceType)
            {
                case NetworkInterfaceType.Wman:
                case NetworkInterfaceType.Wwanpp:
                case NetworkInterfaceType.Wwanpp2:
                    return InternetStatus.InternetByCellular;
                default:
                    return InternetStatus.InternetByWiFi;
            }
        }
        return InternetStatus.NotReachable;
    }
}
