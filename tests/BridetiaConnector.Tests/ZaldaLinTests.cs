using ZaldaLin;
using Xunit;

namespace BridetiaConnector.Tests
{
    /// <summary>
    /// Regras do ZaldaLin que não precisam de base de dados.
    /// </summary>
    public class ZaldaLinTests
    {
        [Fact]
        public void NibValidaDigitosDeControlo()
        {
            Assert.True(ClienteGco.NibIsValid("003500010000000000111"));
            Assert.False(ClienteGco.NibIsValid("003500010000000000112"));
            Assert.False(ClienteGco.NibIsValid("00350001000000000011"));
            Assert.False(ClienteGco.NibIsValid(""));
        }
    }
}
