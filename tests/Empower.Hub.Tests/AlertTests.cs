/*
 * Checks that a confirmation alert runs its action exactly once when Yes is pressed and never on
 * No, while each button press raises Closed once.
 */
using Brimeto.Empower.Hub.Alerts;
using Xunit;

namespace Brimeto.Empower.Hub.Tests
{
    public class AlertTests
    {
        [Fact]
        public void Confirm_RunsItsActionOnceOnYes_AndClosesOnEitherButton()
        {
            int actions = 0;
            int closes = 0;
            var yes = AlertService.Confirm("Remove app", "Remove it?", () => actions++);
            yes.Closed += () => closes++;

            yes.OnPositiveButtonClick();

            Assert.Equal(1, actions);
            Assert.Equal(1, closes);

            var no = AlertService.Confirm("Remove app", "Remove it?", () => actions++);
            no.Closed += () => closes++;

            no.OnNegativeButtonClick();

            // The counters carry over from the first alert, so 1 means the No press ran nothing.
            Assert.Equal(1, actions);
            Assert.Equal(2, closes);
        }
    }
}
