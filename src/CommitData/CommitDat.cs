/*
 * Holds one mapping between a BHT file and a table: file name, direction as the int of a MODE
 * value, table name, field count, and 30 field lengths with 30 matching table fields.
 */
using System;

namespace CommitData
{
    /// <summary>
    /// 通信方向(ModeCBの並び)
    /// </summary>
    public enum MODE
    {
        IN,
        OUT,
        INOUT
    };

    /// <summary>
    /// BHTファイルとテーブルの対応設定
    /// </summary>
    public class CommitDat : IDisposable
    {
        public string BhtFName = "";
        public int Mode = (int)MODE.IN;
        public string TableName = "";
        public short BhtFldCount = 1;
        public short[] BhtFldLen = new short[30];
        public short[] TableFld = new short[30];

        public CommitDat()
        {
            // All 30 lengths start at 1, while TableFld entries keep the default 0.
            for (int i = 0; i < 30; i++)
            {
                BhtFldLen[i] = 1;
            }
        }

        public void Dispose()
        {
        }
    }
}
