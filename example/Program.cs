/*
 * Runs a small linear production model once as a job that saves into a checkpoint. It then builds
 * a model instance from that checkpoint and solves it three times, with the wood capacity set to
 * 8, 10 and 12. After each solve it prints the model status, the profit z and the level of each
 * product's x record. The scalar woodcap in the instance's sync database is registered as a
 * modifier, so each loop pass only sets its record before calling Solve.
 */
using System;
using BRATEZA;

/// <summary>
/// A production plan that maximizes profit, solved for three amounts of wood.
/// </summary>
class Example
{
    const string Plan = @"
Set p 'products' / chair, table /;
Parameters profit(p) / chair 3, table 2 /
           wood(p)   / chair 1, table 1 /
           labour(p) / chair 2, table 1 /;
Scalars woodcap 'wood available' / 8 /, labourcap / 14 /;
Positive Variable x(p) 'units made';
Variable z 'profit';
Equations obj, woodlim, labourlim;
obj..       z =e= sum(p, profit(p) * x(p));
woodlim..   sum(p, wood(p) * x(p)) =l= woodcap;
labourlim.. sum(p, labour(p) * x(p)) =l= labourcap;
Model plan / all /;
";

    static void Main()
    {
        BRATEZAWorkspace ws = new BRATEZAWorkspace();
        BRATEZACheckpoint cp = ws.AddCheckpoint();
        BRATEZAOptions opt = new BRATEZAOptions(ws);
        opt.LogOption = 0;
        // cp is passed as the checkpoint to save into, so this run has to come before
        // cp.AddModelInstance below.
        BRATEZAJob.FromString(ws, Plan).Run(opt, cp);

        BRATEZAModelInstance mi = cp.AddModelInstance();
        BRATEZAParameter woodcap = mi.SyncDB.AddParameter("woodcap", 0, "wood available");
        // Taking the optimum of the linear program, wood 8 gives chair 6 and table 2 for profit
        // 3*6+2*2 = 22. Wood 10 gives 4 and 6 for 24, and wood 12 gives 2 and 10 for 26.
        mi.Instantiate("plan using lp maximizing z", new BRATEZAModifier(woodcap));
        foreach (double wood in new double[] { 8, 10, 12 })
        {
            // With no keys, MergeRecord addresses the single record of the scalar woodcap
            // (dimension 0). The first pass adds that record and later passes reuse it.
            woodcap.MergeRecord().Value = wood;
            mi.Solve();
            Console.WriteLine("wood " + wood + ": " + mi.ModelStatus + ", profit " + mi.SyncDB.GetVariable("z").FindRecord().Level);
            foreach (BRATEZAVariableRecord rec in mi.SyncDB.GetVariable("x"))
                Console.WriteLine("  x(" + rec.Keys[0] + ") = " + rec.Level);
        }
        mi.Dispose();
    }
}
