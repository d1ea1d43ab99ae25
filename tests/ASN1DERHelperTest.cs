using System;
using VelvoBex;
using Xunit;

namespace Security.Tests
{
    public class ASN1DERHelperTest
    {
        // SEQUENCE { OID 1.2.840.113549.1.7.2, [0] { INTEGER 1 }, OCTET STRING 'ab' }
        private static readonly byte[] Der = { 0x30, 0x14, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x07, 0x02, 0xA0, 0x03, 0x02, 0x01, 0x01, 0x04, 0x02, 0x61, 0x62 };

        [Fact]
        public void LeggeElementiDerBenFormati()
        {
            int oid = ASN1DERHelper.SequenceFirstTagPosition(Der, 0);
            Assert.Equal(2, oid);
            Assert.True(ASN1DERHelper.IsOID("1.2.840.113549.1.7.2", Der, oid));
            Assert.False(ASN1DERHelper.IsOID("1.2.840.113549.1.9.16.1.31", Der, oid));
            int contesto = ASN1DERHelper.NextTagPosition(Der, oid);
            Assert.Equal(15, ASN1DERHelper.ContextSpecificFirstTagPosition(Der, contesto, 0));
            Assert.Equal(-1, ASN1DERHelper.ContextSpecificFirstTagPosition(Der, contesto, 1));
            Assert.False(ASN1DERHelper.IsOID("1.2.840.113549.1.7.2", Der, contesto));
            int ottetti = ASN1DERHelper.NextTagPosition(Der, contesto);
            Assert.Equal(new byte[] { 0x61, 0x62 }, ASN1DERHelper.TagValue(Der, ottetti));
            Assert.Equal(2, ASN1DERHelper.TagValueLenght(Der, ottetti));
            Assert.Equal(4, ASN1DERHelper.TagLength(Der, ottetti));
            Assert.Equal(-1, ASN1DERHelper.NextTagPosition(Der, ottetti));
            Assert.Equal(Der.Length, ASN1DERHelper.TagLength(Der, 0));
        }

        [Fact]
        public void CodificaLunghezzeEConfrontaContenuti()
        {
            Assert.Equal(new byte[] { 0x7F }, ASN1DERHelper.DerValueLength(127));
            Assert.Equal(new byte[] { 0x81, 0x80 }, ASN1DERHelper.DerValueLength(128));
            Assert.Equal(new byte[] { 0x82, 0x01, 0x2C }, ASN1DERHelper.DerValueLength(300));
            byte[] lungo = new byte[4 + 300];
            lungo[0] = 0x04; lungo[1] = 0x82; lungo[2] = 0x01; lungo[3] = 0x2C;
            Assert.Equal(300, ASN1DERHelper.TagValueLenght(lungo, 0));
            Assert.True(ASN1DERHelper.Equals(new byte[] { 1, 2 }, new byte[] { 1, 2 }));
            Assert.False(ASN1DERHelper.Equals(new byte[] { 1, 2 }, new byte[] { 1, 3 }));
            Assert.False(ASN1DERHelper.Equals(new byte[] { 1 }, new byte[] { 1, 2 }));
        }

        [Fact]
        public void DerMalformatoLanciaASN1DERException()
        {
            // Lunghezza oltre la fine, lunghezza indefinita (BER), elemento non strutturato, posizione fuori dai limiti.
            Assert.Throws<ASN1DERException>(() => ASN1DERHelper.TagLength(new byte[] { 0x30, 0x05, 0x02, 0x01 }, 0));
            Assert.Throws<ASN1DERException>(() => ASN1DERHelper.TagLength(new byte[] { 0x30, 0x80, 0x00, 0x00 }, 0));
            Assert.Throws<ASN1DERException>(() => ASN1DERHelper.SequenceFirstTagPosition(new byte[] { 0x04, 0x01, 0x00 }, 0));
            Assert.Throws<ASN1DERException>(() => ASN1DERHelper.IsOID("1.2.3", Der, Der.Length));
            Assert.Throws<ASN1DERException>(() => ASN1DERHelper.TagValue(Der, -1));
        }
    }
}
