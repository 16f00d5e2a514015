using System;
using Messenger.Shared;
using MessengerFrontend.Data;
using Xunit;

namespace Game.Tests
{
	public class MessengerTests
	{
		// A message from another player lands in its channel and counts as unread until the
		// channel is viewed (the channel view resets the counter); the own player's do not count.
		[Fact]
		public void ReceivedMessageIsUnreadUntilChannelViewed()
		{
			new MessengerManager().SetOwnPlayer(1, "Me");
			Channel channel = Channel.CreateFakeConversationChannel(2, "Other", "Other", 1, "Me");
			int iNotified = 0;
			channel.MessageAdded += (_channel, _message, _bNotify) => iNotified++;

			var received = new Message { Id = 10, ChannelId = channel.Id, SenderId = 2, SenderName = "Other", MessageType = EMessageType.Text, Content = "hi", SendTime = DateTime.UtcNow };
			channel.AddMessage(received);
			channel.AddMessage(received);

			Assert.Single(channel.Messages);
			Assert.Same(received, channel.LastMessage);
			Assert.Equal(1, channel.NumUnreadMessages);
			Assert.Equal(EMessageReadStatus.Unread, received.ReadStatus);
			Assert.Equal(1, iNotified);

			channel.ResetNumUnreadMessages();
			channel.AddMessage(new Message { Id = 11, ChannelId = channel.Id, SenderId = 1, SenderName = "Me", MessageType = EMessageType.Text, Content = "ok", SendTime = DateTime.UtcNow });

			Assert.Equal(2, channel.Messages.Count);
			Assert.Equal(0, channel.NumUnreadMessages);
		}

		// Messages hold 1 to 140 characters and a channel at most 50 participants; the limits come
		// back after a version change clears them.
		[Fact]
		public void ConfigLimitsHold()
		{
			Assert.Equal(140, MessengerConfig.MessageMaxContentLength);
			Assert.Equal(1, MessengerConfig.MessageMinContentLength);
			Assert.Equal(50, MessengerConfig.ChannelMaxParticipants);

			MessengerConfig.AotBlockClear();
			Assert.Equal(0, MessengerConfig.MessageMaxContentLength);
			MessengerConfig.AotBlockInit();

			Assert.Equal(140, MessengerConfig.MessageMaxContentLength);
			Assert.Equal(50, MessengerConfig.ChannelMaxParticipants);
		}
	}
}
