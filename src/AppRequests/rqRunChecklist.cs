/*
 * Queues a "checklist" request marked start or end that carries whatever RunChecklistForm.Answers
 * holds at that moment, so the form's OK has to come first.
 */
using System.Collections;
using GenLib.Threads;
using RMSLib.AppUI.Checklist;

namespace RMSLib.AppRequests
{
	public static class rqRunChecklist
	{
		public static void SendStartRunChecklist()
		{
			Send("start");
		}

		public static void SendEndRunChecklist()
		{
			Send("end");
		}

		static void Send(string kind)
		{
			tQueue.AddRequest("checklist", new Hashtable { { "kind", kind }, { "answers", RunChecklistForm.Answers } });
		}
	}
}
