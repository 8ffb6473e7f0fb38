using Meltelio;
using Xunit;

namespace Zalsabex.Tests.Client
{
    public class ImageFitTests
    {
        [Fact]
        public void FitBox_ScalesByTheTighterSideAndKeepsTheAspect()
        {
            // Width limits a wide image; height limits when the box is the wider one, also upwards.
            Assert.Equal((100, 50), ImageFit.FitBox(400, 200, 100, 100));
            Assert.Equal((125, 100), ImageFit.FitBox(50, 40, 200, 100));
        }
    }
}
