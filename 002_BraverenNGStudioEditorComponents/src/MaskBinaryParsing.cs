/*
 * Wraps mask asset bytes in a 12-byte header and unwraps them again. Pack writes a magic number at
 * offset 0, the version at 4, the payload length at 8 and the payload from 12. Unpack runs
 * FormatCheck, then reads the version and strips the header. Integers go through BitConverter, so
 * they use the machine's byte order.
 */
using System.Linq;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// 将遮罩asset素材的数据从二进制数据中解析出来，或者反过来将asset素材的数据按指定格式推入二进制
    /// </summary>
    class MaskBinaryParsing
    {
        #region 对外接口

        /// <summary>
        /// 将二进制文件解析出数据
        /// </summary>
        /// <param name="pack">二进制数据</param>
        /// <param name="dataVersion">解出的数据版本</param>
        /// <returns>解出的数据</returns>
        public static byte[] Unpack(byte[] pack, ref int dataVersion)
        {
            // On any format failure the caller gets null and a version of -1 rather than an
            // exception.
            if (FormatCheck(pack))//数据格式合法
            {
                dataVersion = System.BitConverter.ToInt32(pack, versionPos);
                return pack.Skip(dataPos).ToArray();
            }
            else
            {
                dataVersion = -1;
                return null;
            }
        }

        /// <summary>
        /// 将数据压进二进制
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="dataVersion">数据版本</param>
        /// <returns>二进制数据</returns>
        public static byte[] Pack(byte[] data, int dataVersion)
        {
            int dataLen = data.Length;
            var preMagic = System.BitConverter.GetBytes(MagicNumber);
            var tDataLen = System.BitConverter.GetBytes(dataLen);
            var tDataVer = System.BitConverter.GetBytes(dataVersion);

            // A 5-byte payload yields a 17-byte array whose length field holds 5, not 17; a null
            // data array throws at data.Length.
            byte[] result = new byte[dataLen + MaskBinaryParsing.headSize];
            System.Array.Copy(preMagic, 0, result, 0, 4);
            System.Array.Copy(tDataVer, 0, result, MaskBinaryParsing.versionPos, 4);
            System.Array.Copy(tDataLen, 0, result, MaskBinaryParsing.dataLenPos, 4);
            System.Array.Copy(data, 0, result, MaskBinaryParsing.dataPos, data.Length);

            return result;
        }

        #endregion

        #region 私有函数

        /// <summary>
        /// 检查数据格式
        /// </summary>
        /// <param name="pack"></param>
        /// <returns></returns>
        private static bool FormatCheck(byte[] pack)
        {
            if (pack == null || pack.Length < MaskBinaryParsing.headSize)
                return false;

            int magic = System.BitConverter.ToInt32(pack, 0);
            if (magic != MagicNumber)
                return false;//魔数必须符合要求

            // The stored length excludes the header, so the whole pack must be exactly that length
            // plus 12 bytes; any trailing or missing bytes reject it.
            int dataLen = System.BitConverter.ToInt32(pack, dataLenPos) + MaskBinaryParsing.headSize;
            if (dataLen <= 0 || pack.Length != dataLen)
                return false;//数据长度不符合要求

            return true;
        }

        #endregion

        #region 内部状态

        static readonly int MagicNumber = 1298232171;
        /// <summary>
        /// These are the header offsets for the version, the payload length and the payload start;
        /// headSize equals dataPos because the payload follows the header directly.
        /// </summary>
        static readonly int versionPos = 4;
        static readonly int dataLenPos = 8;
        static readonly int dataPos = 12;
        static readonly int headSize = 12;
        #endregion
    }
}
