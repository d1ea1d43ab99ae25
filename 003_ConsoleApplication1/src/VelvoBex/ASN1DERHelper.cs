using System;
using System.Security.Cryptography;

namespace VelvoBex
{
    /// <summary>
    /// Funzioni di lettura e codifica di contenuti ASN.1 in formato DER.
    /// Le posizioni sono gli indici del primo byte (tag) degli elementi nel contenuto.
    /// </summary>
    public static class ASN1DERHelper
    {
        /// <summary>
        /// Legge l'intestazione dell'elemento in posizione position verificandone i limiti.
        /// </summary>
        /// <param name="data">
        /// Contenuto ASN.1.
        /// </param>
        /// <param name="position">
        /// Posizione del tag.
        /// </param>
        /// <param name="headerLength">
        /// Lunghezza di tag e lunghezza.
        /// </param>
        /// <param name="valueLength">
        /// Lunghezza del valore.
        /// </param>
        private static void ReadHeader(byte[] data, int position, out int headerLength, out int valueLength)
        {
            // At least the tag byte and the first length byte must lie inside data.
            if (data == null || position < 0 || position + 2 > data.Length)
                throw new ASN1DERException("Elemento ASN.1 fuori dai limiti del contenuto.");
            // Low five bits all set mark a multi-byte tag number. Only single-byte tags are read,
            // so every header starts with exactly one tag byte.
            if ((data[position] & 0x1F) == 0x1F)
                throw new ASN1DERException("Tag ASN.1 su più byte non supportato.");
            int first = data[position + 1];
            headerLength = 2;
            valueLength = first;
            // Long form: the low seven bits count the big-endian length bytes that follow.
            // Example: 82 01 F4 gives count 2, length 500 and header length 4. A count of zero
            // (0x80, indefinite length) is refused, as are more than four length bytes.
            if (first > 0x7F)
            {
                int count = first & 0x7F;
                if (count == 0 || count > 4 || position + 2 + count > data.Length)
                    throw new ASN1DERException("Lunghezza ASN.1 non valida.");
                long length = 0;
                for (int i = 0; i < count; i++)
                    length = (length << 8) | data[position + 2 + i];
                // Four length bytes can reach 0xFFFFFFFF, which does not fit an int.
                if (length > int.MaxValue)
                    throw new ASN1DERException("Lunghezza ASN.1 non valida.");
                headerLength += count;
                valueLength = (int)length;
            }
            // Summed as long so a large position plus length cannot wrap. Once this check passes,
            // the whole value lies inside data and callers may index it without further checks.
            if ((long)position + headerLength + valueLength > data.Length)
                throw new ASN1DERException("Lunghezza ASN.1 oltre la fine del contenuto.");
        }

        /// <summary>
        /// Indica se l'elemento in posizione position è l'OBJECT IDENTIFIER specificato.
        /// </summary>
        /// <param name="oid">
        /// OID in notazione puntata.
        /// </param>
        /// <param name="data">
        /// Contenuto ASN.1.
        /// </param>
        /// <param name="position">
        /// Posizione dell'elemento.
        /// </param>
        /// <returns>
        /// true se l'elemento è l'OID specificato.
        /// </returns>
        public static bool IsOID(string oid, byte[] data, int position)
        {
            // TagLength checks the bounds before data[position] is read, so a bad position throws
            // ASN1DERException instead of returning false.
            int length = TagLength(data, position);
            if (data[position] != 6) return false;
            // The EncodeOID output is compared byte for byte with the whole element, tag and
            // length bytes included.
            byte[] encoded = CryptoConfig.EncodeOID(oid);
            if (encoded.Length != length) return false;
            for (int i = 0; i < length; i++)
            {
                if (data[position + i] != encoded[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// Posizione del primo elemento contenuto nell'elemento strutturato in posizione position.
        /// </summary>
        /// <param name="data">
        /// Contenuto ASN.1.
        /// </param>
        /// <param name="position">
        /// Posizione dell'elemento strutturato (SEQUENCE, SET, [n]).
        /// </param>
        /// <returns>
        /// Posizione del primo elemento contenuto.
        /// </returns>
        public static int SequenceFirstTagPosition(byte[] data, int position)
        {
            int headerLength;
            int valueLength;
            ReadHeader(data, position, out headerLength, out valueLength);
            // Bit 0x20 marks a constructed encoding. Primitive elements have no children to point
            // at.
            if ((data[position] & 0x20) == 0)
                throw new ASN1DERException("L'elemento ASN.1 non è strutturato.");
            // An empty container is an error rather than a position past its end, so the result
            // always points at a child that exists.
            if (valueLength == 0)
                throw new ASN1DERException("L'elemento ASN.1 strutturato è vuoto.");
            return position + headerLength;
        }

        /// <summary>
        /// Posizione dell'elemento che segue quello in posizione position.
        /// </summary>
        /// <param name="data">
        /// Contenuto ASN.1.
        /// </param>
        /// <param name="position">
        /// Posizione dell'elemento.
        /// </param>
        /// <returns>
        /// Posizione dell'elemento successivo, -1 se si è alla fine del contenuto.
        /// </returns>
        public static int NextTagPosition(byte[] data, int position)
        {
            // Returns -1 only at the end of the whole array, not at the end of the enclosing
            // container. Walking children stops correctly only when that container runs to the end
            // of data.
            int next = position + TagLength(data, position);
            return next < data.Length ? next : -1;
        }

        /// <summary>
        /// Lunghezza complessiva (tag, lunghezza e valore) dell'elemento in posizione position.
        /// </summary>
        /// <param name="data">
        /// Contenuto ASN.1.
        /// </param>
        /// <param name="position">
        /// Posizione dell'elemento.
        /// </param>
        /// <returns>
        /// Lunghezza dell'elemento.
        /// </returns>
        public static int TagLength(byte[] data, int position)
        {
            int headerLength;
            int valueLength;
            ReadHeader(data, position, out headerLength, out valueLength);
            return headerLength + valueLength;
        }

        /// <summary>
        /// Lunghezza del valore dell'elemento in posizione position.
        /// </summary>
        /// <param name="data">
        /// Contenuto ASN.1.
        /// </param>
        /// <param name="position">
        /// Posizione dell'elemento.
        /// </param>
        /// <returns>
        /// Lunghezza del valore.
        /// </returns>
        public static int TagValueLenght(byte[] data, int position)
        {
            int headerLength;
            int valueLength;
            ReadHeader(data, position, out headerLength, out valueLength);
            return valueLength;
        }

        /// <summary>
        /// Valore dell'elemento in posizione position.
        /// </summary>
        /// <param name="data">
        /// Contenuto ASN.1.
        /// </param>
        /// <param name="position">
        /// Posizione dell'elemento.
        /// </param>
        /// <returns>
        /// Valore dell'elemento.
        /// </returns>
        public static byte[] TagValue(byte[] data, int position)
        {
            int headerLength;
            int valueLength;
            ReadHeader(data, position, out headerLength, out valueLength);
            byte[] value = new byte[valueLength];
            Array.Copy(data, position + headerLength, value, 0, valueLength);
            return value;
        }

        /// <summary>
        /// Posizione del primo elemento contenuto nel context-specific [n] in posizione position.
        /// </summary>
        /// <param name="data">
        /// Contenuto ASN.1.
        /// </param>
        /// <param name="position">
        /// Posizione dell'elemento.
        /// </param>
        /// <param name="n">
        /// Numero del tag context-specific.
        /// </param>
        /// <returns>
        /// Posizione del primo elemento contenuto, -1 se l'elemento in posizione position non è [n].
        /// </returns>
        public static int ContextSpecificFirstTagPosition(byte[] data, int position, int n)
        {
            // 0xA0 | n is a constructed context-specific tag, so n is expected in 0..30 for the
            // single-byte form. Unlike the other readers, a position outside data yields -1
            // instead of an exception.
            if (data == null || position < 0 || position >= data.Length || data[position] != (0xA0 | n)) return -1;
            return SequenceFirstTagPosition(data, position);
        }

        /// <summary>
        /// Codifica DER della lunghezza di un valore.
        /// </summary>
        /// <param name="length">
        /// Lunghezza del valore.
        /// </param>
        /// <returns>
        /// Byte della lunghezza.
        /// </returns>
        public static byte[] DerValueLength(int length)
        {
            // Short form covers 0..127. Larger values use a count byte followed by the minimal
            // big-endian bytes: 128 gives 81 80, and 500 gives 82 01 F4.
            if (length < 0x80) return new byte[] { (byte)length };
            int count = 0;
            for (int l = length; l > 0; l >>= 8) count++;
            byte[] result = new byte[count + 1];
            result[0] = (byte)(0x80 | count);
            for (int i = count; i > 0; i--, length >>= 8) result[i] = (byte)length;
            return result;
        }

        /// <summary>
        /// Confronta il contenuto di due array di byte.
        /// </summary>
        /// <param name="a">
        /// Primo array.
        /// </param>
        /// <param name="b">
        /// Secondo array.
        /// </param>
        /// <returns>
        /// true se i due array hanno lo stesso contenuto.
        /// </returns>
        public static bool Equals(byte[] a, byte[] b)
        {
            // Two null arrays compare equal. One null and one non-null array do not.
            if (a == null || b == null) return a == b;
            if (a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i]) return false;
            }
            return true;
        }
    }
}
