/*
 * Looks up text by id in a resource set loaded from this assembly, building it on first lookup;
 * Reload replaces it.
 */
using System.Text;
using System.Resources;

namespace Tallelio.SSHC
{
    public class Strings
    {
        static StringResources _strings;

        public static string GetString(string id)
        {
            if (_strings == null)
                Reload();

            return _strings.GetString(id);
        }

        public static void Reload()
        {
            _strings = new StringResources("WalburySoftware.strings", typeof(Strings).Assembly);
        }
    }
}
