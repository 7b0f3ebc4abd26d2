/*
 * Exercises the database: adding sets, parameters, variables and equations, adding, merging,
 * finding and slicing records, enumeration order, the exceptions raised on misuse,
 * domain-violation reports and checkpoint names. xUnit builds a new DataTests for each test, so
 * each test starts with an empty database and can reuse names such as "i".
 */
using System.Collections.Generic;
using System.Linq;
using BRATEZA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DataTests
{
    private BRATEZADatabase db = new BRATEZAWorkspace().AddDatabase();

    [Fact]
    public void RecordsAreAddedFoundMergedAndEnumerated()
    {
        BRATEZASet i = db.AddSet("i", 1, "plants");
        foreach (string p in new[] { "seattle", "san-diego", "topeka" }) i.AddRecord(p).Text = p.ToUpper();
        BRATEZAParameter a = db.AddParameter("a", 2, "", new List<BRATEZASet> { i, i });
        a.AddRecord("seattle", "topeka").Value = 1;
        a.AddRecord("san-diego", "seattle").Value = 2;
        a.AddRecord("san-diego", "topeka").Value = 3;
        // MergeRecord finds the existing (seattle, topeka) record, so its value goes from 1 to 11;
        // merging the missing (topeka, topeka) next adds a record with value 0.
        a.MergeRecord("seattle", "topeka").Value += 10;
        Assert.Equal(0, a.MergeRecord("topeka", "topeka").Value);
        // Records enumerate in the order they were added, with the merged new record last.
        Assert.Equal(new[] { "seattle.topeka=11", "san-diego.seattle=2", "san-diego.topeka=3", "topeka.topeka=0" },
            a.Cast<BRATEZAParameterRecord>().Select(r => string.Join(".", r.Keys) + "=" + r.Value));
        Assert.Equal("SAN-DIEGO", i.FindRecord("san-diego").Text);
        // "*" matches any label: of the two san-diego records, the last added holds 3 and the
        // first 2.
        Assert.Equal(3, a.LastRecord("san-diego", "*").Value);
        Assert.Equal(2, a.FirstRecord("san-diego", "*").Value);
        Assert.Equal("topeka", i.LastRecord().Keys[0]);
        Assert.Equal(new[] { "i", "a" }, db.Select(s => s.Name));
        // Symbol lookup ignores case, so "A" finds a.
        Assert.Equal(2, db.GetParameter("A").Dim);
    }

    [Fact]
    public void VariablesAndEquationsKeepFiveValues()
    {
        BRATEZAVariableRecord x = db.AddVariable("x", 1, VarType.Positive, "", "*").AddRecord("a");
        Assert.Equal(new[] { 0, double.PositiveInfinity }, new[] { x.Lower, x.Upper });
        x.Level = 2; x.Marginal = 3; x.Scale = 4; x.Upper = 5;
        // A new record object on the found record reads the values set through x, so they are held
        // by the database; the lower bound keeps its default 0.
        BRATEZAVariableRecord y = new BRATEZAVariableRecord(db.GetVariable("x").FindRecord("a"));
        Assert.Equal(new double[] { 2, 3, 0, 5, 4 }, new[] { y.Level, y.Marginal, y.Lower, y.Upper, y.Scale });
        BRATEZAEquationRecord e = db.AddEquation("e", 0, EquType.G).AddRecord();
        e.Lower = 7;
        // A G equation gets lower 0 and upper +infinity; the 7 is read back through a fresh
        // lookup.
        Assert.Equal(new[] { 7, double.PositiveInfinity }, new[] { db.GetEquation("e").FirstRecord().Lower, e.Upper });
        Assert.IsType<BRATEZAEquationRecord>(db.GetEquation("e").Cast<object>().Single());
    }

    [Fact]
    public void MisuseThrows()
    {
        BRATEZASet i = db.AddSet("i", 1);
        i.AddRecord("a");
        Assert.Throws<BRATEZAException>(() => i.AddRecord("a", "b"));
        Assert.Throws<BRATEZAException>(() => i.AddRecord("a"));
        Assert.Throws<BRATEZAException>(() => i.FindRecord("b"));
        Assert.Throws<BRATEZAException>(() => i.LastRecord("b"));
        Assert.Throws<BRATEZAException>(() => db.AddParameter("i", 0));
        Assert.Throws<BRATEZAException>(() => db.GetVariable("i"));
        Assert.Throws<BRATEZAException>(() => db.GetParameter("nothing"));
        // The domain argument 1 is neither a set nor a name, so this throws.
        Assert.Throws<BRATEZAException>(() => db.AddParameter("p", 1, "", 1));
    }

    [Fact]
    public void DomainViolationsNameTheBadRecordAndIndex()
    {
        BRATEZASet i = db.AddSet("i", 1), j = db.AddSet("j", 1, "", i);
        i.AddRecord("a");
        j.AddRecord("a");
        j.AddRecord("b");
        // The third index has the name "k" as its domain, not a set, so it is never reported.
        // (a,b,x) passes because b is a record of j; (c,a,y) fails only at c, (c,d,z) at c and d.
        BRATEZAParameter p = db.AddParameter("p", 3, "", i, j, "k");
        p.AddRecord("a", "b", "x");
        p.AddRecord("c", "a", "y");
        p.AddRecord("c", "d", "z");
        var dvs = p.GetSymbolDVs();
        Assert.Equal(new[] { "c.a.y:True,False,False", "c.d.z:True,True,False" },
            dvs.Select(d => string.Join(".", d.ViolRec.Keys) + ":" + string.Join(",", d.ViolInd)));
        // j has domain i, so its record b, which i lacks, is j's only violation.
        Assert.Equal("b", j.GetSymbolDVs().Single().ViolRec.Keys[0]);
    }

    [Fact]
    public void WorkspaceNamesCheckpointsOnce()
    {
        BRATEZAWorkspace ws = new BRATEZAWorkspace();
        Assert.True(System.IO.Directory.Exists(ws.WorkingDirectory));
        Assert.Equal("cp", ws.AddCheckpoint("cp").Name);
        Assert.NotEqual(ws.AddCheckpoint().Name, ws.AddCheckpoint().Name);
        Assert.Throws<BRATEZAException>(() => ws.AddCheckpoint("cp"));
    }
}
