using System;
using System.Collections.Generic;

namespace Garvelix.Aviation;

/// <summary>Represent a message log.</summary>
public class MessageLog
{
	private List<Message> messages;
	public readonly object SyncRoot = new object();

	/// <summary>Constructor for a new instance.</summary>
	public MessageLog() => messages = new List<Message>();

	/// <summary>Shows and logs a message.</summary>
	/// <param name="message">The message to log/show.</param>
	public void ShowMessage(Message message)
	{
		// The text is written to the console before the lock is taken, so console order may differ
		// from log order when several threads call this.
		Console.WriteLine(message.Text);
		lock (SyncRoot)
		{
			messages.Add(message);
		}
		// Logged is set after the message has been added to the list, so a reader taking a copy in
		// between can see the default time.
		message.Logged = DateTime.Now;

		// Both events are raised outside the lock, so handlers may call GetMessagesSynchronized
		// without deadlocking.
		OnMessageAdded(new MessageEventArgs(message));
		OnMessagesChanged(EventArgs.Empty);
	}

	/// <summary>Event fired when a new message has been added.</summary>
	public event EventHandler<MessageEventArgs> MessageAdded;

	/// <summary>Fires the <see cref="MessageAdded"/> event.</summary>
	/// <param name="e">Event arguments.</param>
	protected void OnMessageAdded(MessageEventArgs e)
	{
		// Handlers run on the thread that called ShowMessage.
		if (MessageAdded != null) MessageAdded(this, e);
	}

	/// <summary>All messages that have been Logged.</summary>
	[Obsolete("Use GetMessagesSynchronized instead.")]
	public IList<Message> Messages => messages;

	/// <summary>Gets a collection of all the messages that have been logged.</summary>
	public IList<Message> GetMessagesSynchronized()
	{
		List<Message> m;
		// Copying under the lock gives callers a snapshot they can enumerate while other threads
		// keep adding messages.
		lock (SyncRoot) m = new List<Message>(messages);
		return m;
	}

	/// <summary>Event fired when the message list has changed.</summary>
	public event EventHandler MessagesChanged;

	/// <summary>Fires the <see cref="MessagesChanged"/> event.</summary>
	/// <param name="e">Event arguments.</param>
	protected virtual void OnMessagesChanged(EventArgs e)
	{
		if (MessagesChanged != null) MessagesChanged(this, e);
	}
}

/// <summary>Represents event arguments for when a new message is added.</summary>
public class MessageEventArgs : EventArgs
{
	private Message message;

	internal MessageEventArgs(Message message)
	{
		this.message = message;
	}
	/// <summary>Gets the message that was added.</summary>
	public Message Message => message;
}

/// <summary>Represent a message, for instance a warning, error or note.</summary>
public class Message
{
	private DateTime logged;

	private string text;

	private MessageSeverity severity;

	public Message(string text, MessageSeverity severity)
	{
		this.text = text;
		this.severity = severity;
	}

	public string Text => text;

	public MessageSeverity Severity => severity;

	public DateTime Logged { get => logged; internal set => logged = value; }

	public override string ToString() => Text;
}
