using System;
using Magma.NUI;
using Magma.NUI.Layout;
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

		// A message row flows its nodes in rows that its link and its texts start (grid weight 1): it
		// measures as wide as its widest row, so the layout wraps no row further than measured (it took
		// the last row's width, wrapped the row's buttons at it and laid them over the rows below).
		[Fact]
		public void RowWithLineBreaksMeasuresItsWidestRow()
		{
			var row = new Group();
			var flow = new Flow();
			row.Layouter = flow;
			// as data-gen writes a row's nodes: grid weight 0, the link's 1
			foreach (float width in new[] { 120f, 80f, 60f })
			{
				var node = new Group { DesiredWidth = new Measure { Count = width, Unit = Unit.Pixel }, DesiredHeight = new Measure { Count = 10, Unit = Unit.Pixel }, GridWeight = width == 60 ? 1 : 0 };
				node.LayoutValidateMeasure(true);
				row.ChildAdd(node);
			}

			Assert.Equal(200f, flow.Measure(row).Width);
		}
	}
}
