/*
 * Reads one audio data-table row, from either a text line or a binary block, into Id, AudioName,
 * AL and Category. Both parsers read the fields in the same order and return true. A malformed
 * number makes them throw rather than return false.
 */
using System;
using System.IO;
using System.Text;
using GameFramework;
using UnityEngine;
using UnityGameFramework.Runtime;
namespace TelroDor
{
    public class TBAudio : DataRowBase
    {
        private int m_Id = 0;       
        public override int Id
        {
            get
            {
                return m_Id;
            }
        }

        public string AudioName
        {
            get;
            private set;
        }

        public string AL
        {
            get;
            private set;
        }
        public int Category
        {
            get;
            private set;
        }

        public override bool ParseDataRow(string dataRowString, object userData)
        {
            string[] columnStrings = dataRowString.Split(DataTableExtension.DataSplitSeparators);
            for (int i = 0; i < columnStrings.Length; i++)
            {
                columnStrings[i] = columnStrings[i].Trim(DataTableExtension.DataTrimSeparators);
            }

            int index = 0;
            // Column 0 is skipped before reading. For columns ["", "3", "Hit", "x", "2"], Id is 3,
            // AudioName is "Hit", AL is "x" and Category is 2.
            index++;
            m_Id = int.Parse(columnStrings[index++]);
            AudioName = columnStrings[index++];
            AL = columnStrings[index++];
            Category = int.Parse(columnStrings[index++]);


            GeneratePropertyArray();
            return true;
        }
        public override bool ParseDataRow(byte[] dataRowBytes, int startIndex, int length, object userData)
        {

            using (MemoryStream memoryStream = new MemoryStream(dataRowBytes, startIndex, length, false))
            {
                using (BinaryReader binaryReader = new BinaryReader(memoryStream, Encoding.UTF8))
                {
                    // The binary form has no leading column to skip. Ints are 7-bit encoded and
                    // strings are length-prefixed UTF-8, so the writer must emit the same four
                    // fields in this order.
                    m_Id = binaryReader.Read7BitEncodedInt32();
                    AudioName = binaryReader.ReadString();
                    AL = binaryReader.ReadString();
                    Category = binaryReader.Read7BitEncodedInt32();
                   
                }
            }

            GeneratePropertyArray();
            return true;
        }
        private void GeneratePropertyArray()
        {
        }

    }
}
