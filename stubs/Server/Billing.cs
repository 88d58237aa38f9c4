// Stands in for the site's CheckOrderService (billing), which can't be had. Every check answers unpaid:
// "积分不足" (not enough points) for the point checks, "会员已过期" (membership expired) for the others; only a user
// that a test marked paid (LocalServer.SetPaid) and whose session cookie comes with the call gets the order done
// ("成功", "单号:<order>").
using System;
using System.Net;

namespace ValriLia.Server
{
    class Billing
    {
        readonly Users users;

        public Billing(Users users) { this.users = users; }

        public void Answer(SoapCall call, HttpListenerResponse response, string user)
        {
            string operation = call.Operation;
            if (operation == "CheckOrderStatus") { call.Reply(response, user == null ? "UnLogin" : users.IsPaid(user) ? "Ordered" : "NoOrder"); return; }
            if (user != null && users.IsPaid(user)) call.Reply(response, "成功 单号:" + Guid.NewGuid().ToString("N"));
            else if (operation.StartsWith("CheckJF") || operation == "CheckPSDUploadAuth") call.Reply(response, "积分不足");
            else call.Reply(response, "会员已过期");
        }
    }
}
