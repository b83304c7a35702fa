/*
 * Classifies the active connection as "WiFi", a cellular generation label or an explanatory error
 * string. The checks run in a fixed order: missing capabilities mean no connection, Wi-Fi wins
 * next, and then the telephony network type is mapped through NetworkTypeHelper.
 */
using System;
using Android.Content.PM;
using Android.Net;
using Android.Telephony;
using VelbeRa.Fennofen.Android.Utils;
using VelbeRa.Fennofen.Core.Services.NetworkStatisticsService;

namespace VelbeRa.Fennofen.Android.Services
{
    public class AndroidNetworkTypeService : INetworkTypeService
    {
        public string GetNetworkType()
        {
            var connectivityManager = global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.ConnectivityService) as ConnectivityManager;
            var networkCapabilities = connectivityManager?.GetNetworkCapabilities(connectivityManager.ActiveNetwork);
            if (networkCapabilities == null)
                return "No internet connection";

            if (networkCapabilities.HasTransport(TransportType.Wifi))
                return "WiFi";

            var telephoneManager = global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.TelephonyService) as TelephonyManager;
            if (telephoneManager == null)
                return "Network type detecting error";

            // Below major version 11, the older NetworkType property is read without any
            // permission check.
            if (Xamarin.Essentials.DeviceInfo.Version.Major < 11)
            {
                return NetworkTypeHelper.MapToSpecificNetworkType(telephoneManager.NetworkType);
            }

            // From version 11 the DataNetworkType read needs READ_PHONE_STATE, so a denied
            // permission returns a message instead of reading it.
            var permissionResult = global::Android.App.Application.Context.CheckSelfPermission("android.permission.READ_PHONE_STATE");
            if (permissionResult == Permission.Denied)
                return "Permission denied";

            return NetworkTypeHelper.MapToSpecificNetworkType(telephoneManager.DataNetworkType);
        }
    }
}
