/*
 * Translates the gateway's three-digit card type codes into display names, returning "Unknown" for
 * anything else.
 */
namespace SelbeLix.Payment.CyberSource.Helpers
{
    internal class CybersourceCardTypeHelper
    {
        public static string GetCardTypeString(string cardType)
        {
            // Matching is exact and ordinal on the whole string, so "1" or "001 " fall through to
            // the default rather than mapping to "Visa".
            switch (cardType)
            {
                case "001":
                    return "Visa";
                case "002":
                    return "MasterCard";
                case "003":
                    return "American Express";
                case "004":
                    return "Discover";
                case "005":
                    return "Diners Club";
                case "006":
                    return "Carte Blanche";
                case "007":
                    return "JCB";
                case "014":
                    return "EnRoute";
                case "021":
                    return "JAL";
                case "024":
                    return "Maestro UK Domestic";
                case "031":
                    return "Delta";
                case "033":
                    return "Visa Electron";
                case "034":
                    return "Dankort";
                case "036":
                    return "Carte Bleue";
                case "037":
                    return "Carta Si";
                case "042":
                    return "Maestro International";
                case "043":
                    return "GE Money UK card";
                case "050":
                    return "Hipercard (sale only)";
                case "054":
                    return "Elo";
                // Also reached for null, since a switch on a null string matches no case label, so
                // callers never get null back.
                default:
                    return "Unknown";
            }
        }
    }
}
