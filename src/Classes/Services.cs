/*
 * Holds five string values shared through static fields, each starting empty; the class has no
 * instance state.
 */
namespace SMSPROCESS.Classes
{
    class Services
    {
        public Services()
        { }
        public static string SMSRAPOR = string.Empty;
        public static string SMSSEND = string.Empty;
        public static string SMSSORGU = string.Empty;
        public static string SMSSORGUKONTOR = string.Empty;
        public static string SMSKARALISTE = string.Empty;
            
    }
}
