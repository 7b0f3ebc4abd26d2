/*
 * Runs programs in the modeling language as jobs: the transport program is saved into a
 * checkpoint, restarted from it with changed data and solved with a scenario set, while bad
 * programs must throw and leave their error in the log. Run sends each job's log to a file named
 * after its checkpoints, checks that the job reported finishing and returns the log text.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BRATEZA;
using Xunit;

public class JobTests
{
    internal const string Transport = @"
Sets i 'plants' / seattle, san-diego /
     j 'markets' / new-york, chicago, topeka /;
Parameters a(i) / seattle 350, san-diego 600 /
           b(j) / new-york 325, chicago 300, topeka 275 /
           d(i,j) / seattle.new-york 2.5, seattle.chicago 1.7, seattle.topeka 1.8
                    san-diego.new-york 2.5, san-diego.chicago 1.8, san-diego.topeka 1.4 /;
Scalar f / 90 /;
Parameter c(i,j);
c(i,j) = f * d(i,j) / 1000;
Positive Variable x(i,j);
Free Variable z;
Equations cost, supply(i), demand(j);
cost..      z =e= sum((i,j), c(i,j) * x(i,j));
supply(i).. sum(j, x(i,j)) =l= a(i);
demand(j).. sum(i, x(i,j)) =g= b(j);
Model transport / all /;
";

    private BRATEZAWorkspace ws = new BRATEZAWorkspace();

    private string Run(string code, BRATEZACheckpoint from, BRATEZACheckpoint to)
    {
        BRATEZAOptions opt = new BRATEZAOptions(ws);
        opt.LogOption = 2;
        // Null checkpoints add nothing to the name: no checkpoints gives log.txt, read by the
        // error test, and to = a gives loga.txt, polled by the overlapping test.
        opt.LogFile = Path.Combine(ws.WorkingDirectory, "log" + from?.Name + to?.Name + ".txt");
        opt.ScrDir = Path.Combine(ws.WorkingDirectory, "scr");
        BRATEZAJob job = BRATEZAJob.FromString(ws, code, from);
        bool finished = false;
        // The event can fire more than once; |= keeps finished true once any event reports the
        // end.
        job.BRATEZAEvent += (s, e) => finished |= e.JobFinished;
        // The assertion sits in finally, so a job that throws must still have raised its finished
        // event.
        try { job.Run(opt, to); }
        finally { Assert.True(finished); }
        return File.ReadAllText(opt.LogFile);
    }

    [Fact]
    public void JobsRestartFromAndSaveIntoCheckpoints()
    {
        BRATEZACheckpoint cp = ws.AddCheckpoint("cp"), cp2 = ws.AddCheckpoint("cp2");
        Assert.Contains("Normal completion", Run(Transport, null, cp));
        Assert.True(File.Exists(Path.Combine(ws.WorkingDirectory, "cp.g00")));
        // The restart sees c from cp and doubles each c(i,j); with the same constraints that
        // doubles the optimal cost, to 307.35 with a floating-point tail.
        string log = Run("Scalar g / 2 /;\nc(i,j) = g * c(i,j);\nsolve transport using lp minimizing z;", cp, null);
        Assert.Contains("objective 307.3499999999999", log);
        // The log must report the instance written, and the control and program files left in
        // Run's scratch directory must hold the model name and the program text.
        log = Run("option lp = convertd;\nSet dict(*,*,*) / 's__'.'scenario'.'' /;\nsolve transport min z us lp scenario dict", cp, cp2);
        Assert.Contains("Instance of transport written", log);
        Assert.Contains("ModelName=transport", File.ReadAllText(Path.Combine(ws.WorkingDirectory, "scr", "bratezacntr.dat")));
        Assert.Contains("f * d(i,j)", File.ReadAllText(Path.Combine(ws.WorkingDirectory, "scr", "bratezaprog.gms")));
        Assert.True(File.Exists(Path.Combine(ws.WorkingDirectory, "cp2.g00")));
    }

    [Theory]
    [InlineData("Set i / a /;\nParameter p(i) / a /;", "*** Error 2: number expected")]
    [InlineData("Set i / a /;\nParameter p(i);\np(j) = 1;", "*** Error 3: unknown symbol j")]
    [InlineData("Variable x, z;\nEquation e;\ne.. z =e= x * x;\nModel m / all /;\nsolve m using lp min z;", "*** Error 5: equation is not linear")]
    public void BadProgramsThrowAndTheLogNamesTheLine(string code, string error)
    {
        Assert.Throws<BRATEZAException>(() => Run(code, null, null));
        Assert.Contains(error, File.ReadAllText(Path.Combine(ws.WorkingDirectory, "log.txt")));
    }

    [Fact]
    public async Task OverlappingJobsEachEndTheirOwnReceiver()
    {
        // grid(n) makes two sets of n labels and sets p on all n×n pairs: 400 gives 160,000
        // records, 800 gives 640,000.
        Func<int, string> grid = n => string.Format("Sets i / {0} /, j / {0} /;\nParameter p(i,j);\np(i,j) = 1;", string.Join(", ", Enumerable.Range(0, n).Select(k => "e" + k)));
        BRATEZACheckpoint a = ws.AddCheckpoint("a"), b = ws.AddCheckpoint("b");
        Task<string> first = Task.Run(() => Run(grid(400), null, a));
        while (!first.IsCompleted && !File.Exists(Path.Combine(ws.WorkingDirectory, "loga.txt"))) Thread.Sleep(10);
        Assert.Contains("Normal completion", Run(grid(800), null, b));
        Assert.Contains("Normal completion", await first);
    }
}
