using System.Collections.Generic;
using System.Linq;
using BRATEZA;
using Xunit;

public class DataTests
{
    [Fact]
    public void SetsAndParametersHoldRecords()
    {
        BRATEZADatabase db = new BRATEZAWorkspace().AddDatabase();
        BRATEZASet i = db.AddSet("i", 1, "plants");
        i.AddRecord("seattle").Text = "north";
        i.AddRecord("san-diego").Text = "south";
        BRATEZAParameter a = db.AddParameter("a", 2, "", i, "j");
        a.AddRecord("seattle", "x").Value = 1;
        a.AddRecord("san-diego", "y").Value = 2;
        a.AddRecord("san-diego", "z").Value = 3;
        Assert.Equal(new[] { "seattle|north", "san-diego|south" }, i.Cast<BRATEZASetRecord>().Select(r => r.Keys[0] + "|" + r.Text));
        Assert.Equal(2.0, a.FindRecord("san-diego", "y").Value);
        Assert.Equal(3.0, a.LastRecord("san-diego", "*").Value);
        Assert.Equal(1.0, a.FirstRecord("*", "x").Value);
        Assert.Equal(2, db.NrSymbols);
    }
}
