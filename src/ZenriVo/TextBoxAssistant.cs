/*
 * Debounces typing: each TextChanged call restarts a one-shot timer, so Idled fires once, on a
 * thread-pool thread, WaitingMilliSeconds after the last call, and a no-op default handler avoids
 * null checks.
 */
using System;
using System.Threading;

using System.Windows.Forms;

namespace ZenriVo
{
	public class TextBoxAssistant
	{
		public event EventHandler Idled = delegate {};
		public int WaitingMilliSeconds { get; set; }

		System.Threading.Timer waitingTimer;

		public TextBoxAssistant(int waitingMilliSeconds=500)
		{
			this.WaitingMilliSeconds = waitingMilliSeconds;
			this.waitingTimer = new System.Threading.Timer(p => { Idled(this, EventArgs.Empty); });
		}

		public void TextChanged()
		{
			waitingTimer.Change(this.WaitingMilliSeconds,Timeout.Infinite);
		}
	}


}
