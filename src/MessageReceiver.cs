/*
 * Receives WM_COPYDATA window messages on a hidden form and forwards each carried string to the
 * job as an event. CreateAndStart builds the form and runs its message loop on its own thread, and
 * SetVisibleCore creates the window handle while keeping the form hidden. Stop needs that handle,
 * raises a final job-finished event, then closes the form on its own thread.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;

namespace BRATEZA
{
  internal class MessageReceiver : Form
  {
    private BRATEZAJob job;
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct COPYDATASTRUCT
    {
      public IntPtr dwData;
      public int cbData;
      [MarshalAs(UnmanagedType.LPStr)] public string lpData;
    }

    private int WM_COPYDATA = 74;

    private MessageReceiver(BRATEZAJob job)
    {
      this.job = job;
      this.Name = "bratezaMessageReceiver";
      this.Text = Name;
    }

    public static MessageReceiver CreateAndStart(BRATEZAJob job)
    {
      MessageReceiver mr = new MessageReceiver(job);
      // A Windows Forms message loop needs an STA thread, and as a background thread it does not
      // keep the process alive.
      Thread thread = new Thread(mr.runForm);
      thread.SetApartmentState(ApartmentState.STA);
      thread.IsBackground = true;
      thread.Start();
      return mr;
    }

    public void Stop()
    {
      // The handle is created from SetVisibleCore on the form thread, so calling Stop before that
      // thread has started throws; Run waits for the handle before it starts the job.
      if (!IsHandleCreated)
        throw new InvalidOperationException("Message receiver not started");

      BRATEZAEventArgs gea = new BRATEZAEventArgs();
      gea.JobFinished = true;
      gea.Message = "Job has finished";
      job.GenerateBRATEZAEvent(gea);
      Invoke(new MethodInvoker(endForm));
    }

    private void runForm()
    {
      Application.Run(this);
    }

    private void endForm()
    {
      this.Close();
    }

    protected override void SetVisibleCore(bool value)
    {
      if (!IsHandleCreated)
        // Force handle creation
        CreateHandle();

      // Forcing value to false keeps the window from ever showing, while the handle created above
      // still lets it receive messages.
      value = false;
      base.SetVisibleCore(value);
    }

    protected override void WndProc(ref Message m)
    {
      if (m.Msg == WM_COPYDATA)
      {
        COPYDATASTRUCT cds = (COPYDATASTRUCT)m.GetLParam(typeof(COPYDATASTRUCT));
        BRATEZAEventArgs gea = new BRATEZAEventArgs();
        gea.Message = cds.lpData;
        job.GenerateBRATEZAEvent(gea);
      }

      base.WndProc(ref m);
    }
  }
}
