/*
 * Holds a user's id, session id, type, email address, last access time and selected product; the
 * copy constructor copies all six fields.
 */
using System;
using UnityEngine;

public class RDUser
{
	public RDUser () {}
	public RDUser (RDUser user)
	{
		userId = user.userId;
		sessionId = user.sessionId;
		userType = user.userType;
		userEmailAddress = user.userEmailAddress;
		lastAccessedTime = user.lastAccessedTime;
		currentSelectedProduct = user.currentSelectedProduct;
	}

	// Notice data
	public string userId;
	public string sessionId;
	public UserType userType;
	public string userEmailAddress;
	public DateTime lastAccessedTime;
	public string currentSelectedProduct;
}
