// Stand-in for the program's string decoder, which is not part of this library.
// clsGlobal hides its connection string behind EncDec.Decrypt; that hidden string is not to be
// decoded, so this stand-in decodes nothing and returns an empty string. The program that uses
// the library sets clsGlobal.bizman.ConnectionString and clsGlobal.connection_string at its start.
namespace OAP
{
    public static class EncDec
    {
        public static string Decrypt(string text, string key)
        {
            return string.Empty;
        }
    }
}
