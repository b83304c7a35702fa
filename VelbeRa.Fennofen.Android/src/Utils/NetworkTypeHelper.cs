/*
 * Maps Android telephony network types to generation labels for network statistics: NR gives "5G",
 * LTE gives "4G", UMTS, EVDO, the HSPA family, eHRPD and TD-SCDMA give "3G", and GPRS, EDGE, CDMA,
 * 1xRTT, iDEN and GSM give "2G".
 */
using Android.Telephony;

namespace VelbeRa.Fennofen.Android.Utils
{
    public abstract class NetworkTypeHelper
    {
        public static string MapToSpecificNetworkType(NetworkType networkType)
        {
            switch (networkType)
            {
                case NetworkType.Nr: return "5G";
                case NetworkType.Lte: return "4G";
                case NetworkType.Umts: return "3G";
                case NetworkType.Evdo0: return "3G";
                case NetworkType.EvdoA: return "3G";
                case NetworkType.Hsdpa: return "3G";
                case NetworkType.Hsupa: return "3G";
                case NetworkType.Hspa: return "3G";
                case NetworkType.EvdoB: return "3G";
                case NetworkType.Ehrpd: return "3G";
                case NetworkType.Hspap: return "3G";
                case NetworkType.TdScdma: return "3G";
                case NetworkType.Gprs: return "2G";
                case NetworkType.Edge: return "2G";
                case NetworkType.Cdma: return "2G";
                case NetworkType.OneXrtt: return "2G";
                case NetworkType.Iden: return "2G";
                case NetworkType.Gsm: return "2G";
                // Any other value, including unknown or newer types, returns the same error text
                // the type service uses when telephony is unavailable.
                default: return "Network type detecting error";
            }
        }
    }
}
