// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredInt: only the crypto key that the game sets.
namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt
    {
        private static int s_cryptoKey = 444444;

        public static void SetNewCryptoKey(int newKey) { s_cryptoKey = newKey; }
    }
}
