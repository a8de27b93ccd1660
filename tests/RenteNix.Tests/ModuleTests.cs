using System.Linq;
using System.Reflection;
using Agilent.Interceptor.Framework;
using RenteNix;
using Xunit;

namespace RenteNix.Tests
{
    public class ModuleTests
    {
        [Fact]
        public void RaldaVio_LoadsAndOffersItsHandlers()
        {
            var module = new RaldaVio();
            var patterns = module.GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SelectMany(m => m.GetCustomAttributes<InterceptAttribute>())
                .Select(a => a.CommandPattern)
                .ToList();
            Assert.True(patterns.Count > 900, patterns.Count.ToString());
            Assert.Contains("*IDN?", patterns);
            Assert.Contains("QCOM:SYSTem:PRESet", patterns);
        }
    }
}
