/*
 * Module type for the back button, looked up to decide whether back handling is enabled.
 */
using Jalbelio.Base;
using System;

[Serializable]
public class BackButtonMHModule : MHModule
{
	public BackButtonMHModule()
	{

	}
}
