// Stands in for IMBaseLibrary.ActivateKey of the absent IMBaseLibrary: the check of a licence key.
// The licence check stays in force and no key is made for it: this stand-in accepts no key, so
// every key comes back not valid.
using ToolsHelper.AESManager;

namespace IMBaseLibrary
{
    public class ActivateKey
    {
        /// <summary>The state of the key for the product letters; Valid is always false here.</summary>
        public KeyState VerifyKey(char productChar1, char productChar2, string key)
        {
            return new KeyState();
        }
    }
}
