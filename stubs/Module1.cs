// Stand-in for the USB licence key (a device that can't be had here).
// It always answers that no key is present: MainForm then says so and closes, or stops receiving.
using System;

namespace BhtTcpCom
{
    internal static class Module1
    {
        /// <summary>
        /// USBライセンスキーの確認。10000 がキー有り、それ以外はキー無し
        /// </summary>
        public static int qp(uint n, Random rnd)
        {
            return 0;
        }
    }
}
