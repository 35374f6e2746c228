/*
 * Holds a one-way done flag and a last-activity time that a deployment worker shares with its
 * operation runner as its stop signal.
 */
using System;

internal sealed class CompletionState {
	private DateTime lastActivity;
	private Boolean done;
	public CompletionState() {
	}

	public DateTime GetLastActivity() {
		return lastActivity;
	}

	private void SetLastActivity(DateTime value) {
		lastActivity = value;
	}

	public Boolean IsDone() {
		return done;
	}

	private void SetDone(Boolean value) {
		done = value;
	}

	public void Touch() {
		this.SetLastActivity(DateTime.UtcNow);
	}

	public void MarkDone() {
		this.SetDone(true);
	}
}
