/*
 * Tests model instances of a small production plan. The constructor runs the program once into a
 * checkpoint, and each test builds an instance whose SyncDB holds the modifiers woodcap and xup,
 * changes their records and solves. Solved returns "z:x(chair),x(table)", so 24:4,6 is 3·4 + 2·6.
 * With no modifier records the base data solves to 22:6,2, where wood 6 + 2 = 8 and labour 12 + 2
 * = 14 both bind.
 */
using System;
using System.IO;
using System.Linq;
using BRATEZA;
using Xunit;

public class ModelInstanceTests
{
    // max 3 chair + 2 table  s.t.  chair + table <= woodcap (8),  2 chair + table <= 14
    private const string Plan = @"
Set p / chair, table /;
Parameters profit(p) / chair 3, table 2 /, labour(p) / chair 2, table 1 /;
Scalars woodcap / 8 /, labourcap / 14 /;
Positive Variable x(p);
Variable z;
Equations obj, woodlim, labourlim;
obj..       z =e= sum(p, profit(p) * x(p));
woodlim..   sum(p, x(p)) =l= woodcap;
labourlim.. sum(p, labour(p) * x(p)) =l= labourcap;
Model plan / all /;
";

    private BRATEZAWorkspace ws = new BRATEZAWorkspace();
    private BRATEZACheckpoint cp;
    private BRATEZAModelInstance mi;
    private BRATEZAParameter woodcap, xup;

    public ModelInstanceTests()
    {
        // xUnit runs this constructor for every test, so each gets its own workspace and
        // checkpoint.
        cp = ws.AddCheckpoint();
        BRATEZAOptions opt = new BRATEZAOptions(ws);
        opt.LogOption = 0;
        BRATEZAJob.FromString(ws, Plan).Run(opt, cp);
    }

    /// <summary>An instance with modifiers woodcap and x.up from xup.</summary>
    private void Instantiate(BRATEZAModelInstance.SymbolUpdateType xupType = BRATEZAModelInstance.SymbolUpdateType.Inherit)
    {
        mi = cp.AddModelInstance();
        woodcap = mi.SyncDB.AddParameter("woodcap", 0);
        xup = mi.SyncDB.AddParameter("xup", 1);
        BRATEZAVariable x = mi.SyncDB.AddVariable("x", 1, VarType.Positive);
        // When xupType is not Inherit it overrides the update type passed to Solve for x.up.
        mi.Instantiate("plan using lp maximizing z", new BRATEZAModifier(woodcap), new BRATEZAModifier(x, UpdateAction.Upper, xup, xupType));
    }

    private string Solved(BRATEZAModelInstance m, BRATEZAModelInstance.SymbolUpdateType type = BRATEZAModelInstance.SymbolUpdateType.BaseCase, TextWriter log = null, BRATEZAModelInstanceOpt opt = null)
    {
        m.Solve(type, log, opt);
        return m.SyncDB.GetVariable("z").FindRecord().Level + ":" + string.Join(",", m.SyncDB.GetVariable("x").Cast<BRATEZAVariableRecord>().Select(r => r.Level));
    }

    [Fact]
    public void SolvesWithChangedModifierData()
    {
        Instantiate();
        woodcap.AddRecord().Value = 10;
        // Wood 10 and labour 14 meet at chair 4, table 6: z = 12 + 12 = 24.
        Assert.Equal("24:4,6", Solved(mi));
        Assert.Equal(ModelStat.OptimalGlobal, mi.ModelStatus);
        Assert.Equal(SolveStat.Normal, mi.SolveStatus);
        woodcap.FindRecord().Value = 12;
        // Wood 12 moves the corner to chair 2, table 10: z = 6 + 20 = 26.
        Assert.Equal("26:2,10", Solved(mi));
        xup.AddRecord("table").Value = 4;
        // Table capped at 4 leaves labour room for chair (14 − 4)/2 = 5, so z = 15 + 8 = 23.
        Assert.Equal("23:5,4", Solved(mi));
        // One more unit of labourcap adds half a chair, worth 3 · 0.5 = 1.5.
        Assert.Equal(1.5, mi.SyncDB.GetEquation("labourlim").FirstRecord().Marginal);
    }

    [Fact]
    public void UpdateTypesDecideWhatRemovedRecordsGet()
    {
        Instantiate();
        xup.AddRecord("chair").Value = 1;
        woodcap.AddRecord().Value = 10;
        // Chair capped at 1 lets wood take table to 9, labour 11 ≤ 14, so z = 3 + 18 = 21.
        Assert.Equal("21:1,9", Solved(mi, BRATEZAModelInstance.SymbolUpdateType.Inherit));
        xup.DeleteRecord("chair");
        woodcap.DeleteRecord();
        // With both records deleted, Accumulate keeps the last solve's values; BaseCase restores
        // woodcap 8 and the base bounds, and Zero sets woodcap and x.up to 0.
        Assert.Equal("21:1,9", Solved(mi, BRATEZAModelInstance.SymbolUpdateType.Accumulate));
        Assert.Equal("22:6,2", Solved(mi, BRATEZAModelInstance.SymbolUpdateType.BaseCase));
        Assert.Equal("0:0,0", Solved(mi, BRATEZAModelInstance.SymbolUpdateType.Zero));

        // This modifier's Zero wins over Solve's BaseCase, so x.up is 0 for both products and z is
        // 0.
        Instantiate(BRATEZAModelInstance.SymbolUpdateType.Zero);
        Assert.Equal("0:0,0", Solved(mi, BRATEZAModelInstance.SymbolUpdateType.BaseCase));
    }

    [Fact]
    public void MisuseThrows()
    {
        mi = cp.AddModelInstance("a");
        Assert.Throws<BRATEZAException>(() => cp.AddModelInstance("a"));
        Assert.Throws<BRATEZAException>(() => mi.CopyModelinstance());
        // The symbol is added, as it is found further down, but a record before instantiation
        // throws.
        Assert.Throws<BRATEZAException>(() => mi.SyncDB.AddParameter("woodcap", 0).AddRecord());
        mi.SyncDB.AddParameter("labourcap", 0);
        // This fails while SyncDB also holds labourcap, which no modifier names.
        Assert.Throws<BRATEZAException>(() => mi.Instantiate("plan using lp maximizing z", new BRATEZAModifier(mi.SyncDB.GetParameter("woodcap"))));
        Assert.Throws<BRATEZAException>(() => cp.AddModelInstance().Instantiate("plan using nlp maximizing z"));

        Instantiate();
        Assert.Throws<BRATEZAException>(() => mi.Instantiate("plan using lp maximizing z"));
        Assert.Throws<BRATEZAException>(() => mi.SyncDB.AddParameter("p", 0));
        // desk is no label of p, so the record matches nothing and Solve throws; NoMatchLimit 1
        // tolerates it, giving the base optimum.
        xup.AddRecord("desk").Value = 1;
        Assert.Throws<BRATEZAException>(() => mi.Solve());
        Assert.Equal("22:6,2", Solved(mi, opt: new BRATEZAModelInstanceOpt { NoMatchLimit = 1 }));
        Assert.Throws<BRATEZAException>(() => mi.Solve(miOpt: new BRATEZAModelInstanceOpt { NoMatchLimit = 1, Solver = "nosolver" }));
        mi.Dispose();
        Assert.Throws<BRATEZAException>(() => mi.Solve());
    }

    [Fact]
    public void SolveLogsToTheWriterGiven()
    {
        Instantiate();
        StringWriter log = new StringWriter();
        Solved(mi, log: log);
        // The fresh writer must hold exactly one status line, so the first solve's log stayed in
        // the first writer.
        Solved(mi, log: log = new StringWriter());
        Assert.Single(log.ToString().Split('\n'), l => l.StartsWith("--- Model status 1"));
        File.WriteAllText(Path.Combine(ws.WorkingDirectory, "glpk.opt"), "presolve on");
        // OptFile 1 makes the solve read the option file written above and echo its line.
        Solved(mi, log: log = new StringWriter(), opt: new BRATEZAModelInstanceOpt { OptFile = 1 });
        Assert.Contains(">>  presolve on", log.ToString());
        TextWriter console = Console.Out;
        // The finally restores the console; 3 rows and 3 columns are the three equations and
        // x(chair), x(table), z.
        Console.SetOut(log = new StringWriter());
        try { Solved(mi, log: Console.Out); }
        finally { Console.SetOut(console); }
        Assert.Contains("--- GLPK: 3 rows, 3 columns", log.ToString());
    }

    [Fact]
    public void DebugWritesTheInstanceFiles()
    {
        Instantiate();
        Solved(mi, opt: new BRATEZAModelInstanceOpt { Debug = true });
        string dir = Path.Combine(ws.WorkingDirectory, mi.Name);
        // e3 is labourlim, with labour coefficients 2 and 1 of chair and table.
        Assert.Contains("e3.. 2*x2 + 1*x3 =l= 14;", File.ReadAllText(Path.Combine(dir, "brateza.gms")));
        Assert.Contains("e3 x2 2", File.ReadAllText(Path.Combine(dir, "jacobian.gdx")));
        Assert.Contains("e3 labourlim()", File.ReadAllText(Path.Combine(dir, "dictmap.gdx")));
    }

    [Fact]
    public void CopiesSolveApartAndInterruptStopsOneSolve()
    {
        Instantiate();
        // The copy has its own SyncDB: woodcap 12 there gives 26:2,10 while mi still solves the
        // base case.
        BRATEZAModelInstance copy = mi.CopyModelinstance();
        copy.SyncDB.GetParameter("woodcap").AddRecord().Value = 12;
        Assert.Equal("26:2,10", Solved(copy));
        Assert.Equal("22:6,2", Solved(mi));
        // The interrupt ends mi's solve with status User; the copy still solves normally.
        mi.Interrupt();
        mi.Solve();
        Assert.Equal(SolveStat.User, mi.SolveStatus);
        Assert.Equal("26:2,10", Solved(copy));
        Assert.Equal(SolveStat.Normal, copy.SolveStatus);
    }
}
