/*
 * Packs a string as Base64 text: four bytes holding the UTF-8 byte length, followed by the GZip
 * data, and unpacks it back. The prefix is written with BitConverter in the machine's byte order,
 * so both ends need the same endianness.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

public class StringCompressor
{
    public static string CompressString(string text)
    {
        byte[] buffer = Encoding.UTF8.GetBytes(text);
        
        MemoryStream ms = new MemoryStream();
        // leaveOpen keeps ms usable after the GZip stream is disposed, and disposing it flushes
        // the last compressed bytes.
        using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress, true))
        {
            zip.Write(buffer, 0, buffer.Length);
        }
 
        // Rewinds so that the read below starts at the first compressed byte.
        ms.Position = 0;

        byte[] compressed = new byte[ms.Length]; 
        ms.Read(compressed, 0, compressed.Length);
 
        byte[] gzBuffer = new byte[compressed.Length + 4];
        System.Buffer.BlockCopy(compressed, 0, gzBuffer, 4, compressed.Length);
        // The prefix counts UTF-8 bytes, not characters: "héllo" stores 6.
        System.Buffer.BlockCopy(System.BitConverter.GetBytes(buffer.Length), 0, gzBuffer, 0, 4);
        return Convert.ToBase64String(gzBuffer);
    }
 
    public static string DecompressString(string compressedText)
    {
        byte[] gzBuffer = Convert.FromBase64String(compressedText);
        
        using (MemoryStream ms = new MemoryStream())
        {
            // The prefix sizes the output buffer; reading goes on until it is full.
            int msgLength = BitConverter.ToInt32(gzBuffer, 0);
            // Everything after the four-byte prefix is the GZip data.
            ms.Write(gzBuffer, 4, gzBuffer.Length - 4);

            byte[] buffer = new byte[msgLength];

            ms.Position = 0;
            using (GZipStream zip = new GZipStream(ms, CompressionMode.Decompress))
            {
                // ReadExactly throws EndOfStreamException if the data ends before msgLength bytes
                // have been read.
                zip.ReadExactly(buffer, 0, buffer.Length);
            }

            return Encoding.UTF8.GetString(buffer);
        }
    }
}
