/*
 * Checks that GetLocationSizeDescription returns "1" for a work-type-4 ticket and the site size as
 * text, here "12.5", for work type 1.
 */
using TelviRia.Models.Bradezo;

namespace TelviRia.Tests;

public class ModelRulesTests
{
    [Fact]
    public void LocationSizeCountsOneLocationForWorkTypeFourAndTheSiteSizeOtherwise()
    {
        var location = new WorkOrderTicketLocation { SiteSize = 12.5m };

        Assert.Equal("1", location.GetLocationSizeDescription(new WorkOrderTicket { WorkTypePk = 4 }));
        Assert.Equal("12.5", location.GetLocationSizeDescription(new WorkOrderTicket { WorkTypePk = 1 }));
    }
}
