/*
 * Reports the current connection's signal level as a string for network statistics. Wi-Fi
 * connections are measured through WifiManager, with the API chosen by OS major version. Anything
 * else, including having no active network, falls through to the cellular signal from
 * TelephonyManager. Failures return the text "Network Signal Error" instead of a level.
 */
using System;
using Android.Net;
using Android.Net.Wifi;
using Android.Telephony;
using VelbeRa.Fennofen.Core.Services.NetworkStatisticsService;
using VelbeRa.Fennofen.Core.Analytics.Utils;

namespace VelbeRa.Fennofen.Android.Services
{
    public class AndroidNetworkSignalService : INetworkSignalService
    {
        public string GetNetworkSignalQuality()
        {
            var connectivityManager = global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.ConnectivityService) as ConnectivityManager;
            var wifiManager = global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.WifiService) as WifiManager;
            var network = connectivityManager?.GetNetworkCapabilities(connectivityManager.ActiveNetwork);
            if (network != null && network.HasTransport(TransportType.Wifi))
            {
                if (wifiManager == null)
                    return "Network Signal Error";

                // On major version 11 and up, the instance CalculateSignalLevel maps the
                // capabilities' signal strength onto the system's own level scale.
                if (Xamarin.Essentials.DeviceInfo.Version.Major >= 11)
                {
					var level = wifiManager.CalculateSignalLevel(network.SignalStrength);
					return level.ToString();
                }

                var currentSignalStrength = wifiManager.ConnectionInfo?.Rssi; // The average RSSI (signal strength) for the access point
                if (currentSignalStrength != null)
                {
					// The older path buckets the access point RSSI into five levels, so the result
					// is between 0 and 4.
					var level = WifiManager.CalculateSignalLevel((int) currentSignalStrength, 5);
					return level.ToString();
                }
                return "Network Signal Error";
            }

            var telephoneManager = global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.TelephonyService) as TelephonyManager;
            var signalStrength = telephoneManager?.SignalStrength;
            if (signalStrength == null)
                return "Network Signal Error";

            return signalStrength.Level.ToString();
        }
    }
}
