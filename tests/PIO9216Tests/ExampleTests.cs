using Xunit;

namespace PIO9216Tests
{
    /// <summary>
    /// The collection fixture gives these tests the same StandInInstruments as the other tests of
    /// the collection, so settings changed by those tests are still in the instruments here.
    /// </summary>
    [Collection("Stand-in instruments")]
    public class ExampleTests
    {
        private readonly StandInInstruments _instruments;

        public ExampleTests(StandInInstruments instruments)
        {
            _instruments = instruments;
        }

        [Fact]
        public void ExampleSetsAndReadsBackThroughTheLibrary()
        {
            string output = Pioutil.RunProgram("PIO9216Example.dll", _instruments.Ports, null).Out;
            Assert.Contains("Model: PIO-9216\nSerial number: 9216A001\n", output);
            Assert.Contains("MASTER_STATE=OFF\nDATA_STEREOMONO=MONO\nDATA_JUSTIFICATION=RIGHT\n", output);
        }
    }
}
