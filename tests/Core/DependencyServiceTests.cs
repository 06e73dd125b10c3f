using System;
using System.Collections.Generic;
using System.Reflection;
using Daldevel.Launcher.DependencyServices;
using Xunit;

namespace Daldevel.Tests.Core
{
    public class DependencyServiceTests
    {
        [Fact]
        public void ServicesAreBuiltInDependencyOrderAndTheHigherPriorityWinsASharedSlot()
        {
            var services = new DependencyService();
            new CascadingDependencyServiceTypeRegistrer(services, new AttributeDependencyServiceTypeProvider(new TestAssemblyProvider())).RegisterServices();

            // Built after the clock it needs, through its internal constructor.
            var report = services.Get<Report>();
            Assert.NotNull(report);
            Assert.Same(services.Get<Clock>(), report.Clock);

            // Declared first, the derived class still keeps the shared slot with its priority, and
            // its one instance serves both keys; the base class is not built.
            Assert.IsType<DerivedDiagnostics>(services.Get<BaseDiagnostics>());
            Assert.Same(services.Get<BaseDiagnostics>(), services.Get<DerivedDiagnostics>());

            // A class that wins its own slot but loses the clock's to a higher priority keeps out
            // of the clock's slot.
            Assert.IsType<PreciseClock>(services.Get<Clock>());
            Assert.IsType<Stopwatch>(services.Get<Stopwatch>());

            // A service whose constructor needs an unregistered type is left out.
            Assert.Null(services.Get<Orphan>());
            Assert.Same(services, services.Get<IDependencyService>());
        }

        private class TestAssemblyProvider : IDependencyServiceAssemblyProvider
        {
            public IEnumerable<Assembly> GetAssemblies() => new[] { typeof(DependencyServiceTests).Assembly };
        }

        [DependencyService(typeof(Stopwatch))]
        [DependencyService(typeof(Clock))]
        public class Stopwatch : Clock
        {
        }

        [DependencyService(typeof(Report))]
        public class Report
        {
            internal Report(Clock clock)
            {
                Clock = clock;
            }

            public Clock Clock { get; }
        }

        [DependencyService(typeof(Clock))]
        public class Clock
        {
        }

        [DependencyService(typeof(Clock), 1)]
        public class PreciseClock : Clock
        {
        }

        [DependencyService(typeof(BaseDiagnostics), 1)]
        [DependencyService(typeof(DerivedDiagnostics))]
        public class DerivedDiagnostics : BaseDiagnostics
        {
        }

        [DependencyService(typeof(BaseDiagnostics))]
        public class BaseDiagnostics
        {
        }

        [DependencyService(typeof(Orphan))]
        public class Orphan
        {
            public Orphan(Uri unregistered)
            {
            }
        }
    }
}
