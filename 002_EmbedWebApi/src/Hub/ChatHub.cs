/*
 * Relays each chat message to every connected client.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;

namespace Embed.WebApi.Hub
{
    public class ChatHub : Microsoft.AspNetCore.SignalR.Hub
    {
        public async Task SendMessage(string user, string message)
        {
            // Local server time is appended with no separator.
            await Clients.All.SendAsync("ReceiveMessage", user, message + DateTime.Now.ToString());
        }
    }
}
