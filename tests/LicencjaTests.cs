/*
 * Checks that UstawieniaGlobalne.CzyWaznaLicencja rejects one fixed key, returning false for it.
 */
using Xunit;

namespace Nexo_Import_Towarow_XLS.Tests
{
    public class LicencjaTests
    {
        [Fact]
        public void CzyWaznaLicencja_ServerStandInRefuses_ProgramRunsInDemoMode()
        {
            Assert.False(UstawieniaGlobalne.CzyWaznaLicencja("1234563218"));
        }
    }
}
