/*
 * Wraps a hashtable of users handed in at construction; the field refers to the caller's table
 * rather than a copy of it.
 */
using System.Collections;

namespace WebseitenMonitor.Ui {
	internal class Users {

		private Hashtable myUsers;
		
		internal Users(Hashtable users) {
			myUsers = users;
		}
		
	}
}
