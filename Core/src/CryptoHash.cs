using System.Security.Cryptography;
using System.Text;

namespace Core;

public static class CryptoHash
{
    /// <summary>
    /// Name-based GUID, version 5 of RFC 4122: SHA-1 over the namespace and the UTF-8 name, so the
    /// same namespace and name always give the same id.
    /// </summary>
    public static Guid GuidV5(Guid namespaceId, string name)
    {
        byte[] ns = namespaceId.ToByteArray();
        SwapByteOrder(ns);
        byte[] nameBytes = Encoding.UTF8.GetBytes(name ?? string.Empty);

        byte[] hash;
        using (var sha1 = SHA1.Create())
        {
            sha1.TransformBlock(ns, 0, ns.Length, null, 0);
            sha1.TransformFinalBlock(nameBytes, 0, nameBytes.Length);
            hash = sha1.Hash!;
        }

        byte[] result = new byte[16];
        Array.Copy(hash, result, 16);
        result[6] = (byte)((result[6] & 0x0F) | 0x50);
        result[8] = (byte)((result[8] & 0x3F) | 0x80);
        SwapByteOrder(result);
        return new Guid(result);
    }

    // Guid.ToByteArray keeps the first three fields little-endian; RFC 4122 hashes them big-endian.
    private static void SwapByteOrder(byte[] guid)
    {
        Swap(guid, 0, 3);
        Swap(guid, 1, 2);
        Swap(guid, 4, 5);
        Swap(guid, 6, 7);
    }

    private static void Swap(byte[] b, int i, int j) => (b[i], b[j]) = (b[j], b[i]);
}
