/*
 * Update service for grouped updates. GroupedUpdates casts the base Updates, so that object must
 * implement IGroupedAvailableUpdates.
 */
using System;
using System.Collections.Generic;

namespace Qualefen.Infrastructure.ApplicationUpdates
{
	public class GroupedUpdatesService : UpdatesService, IGroupedUpdatesService
	{

		public GroupedUpdatesService(
			string title,
			Dictionary<string, Version> currentVersions,
			IWebOperations webOperations,
			IFileOperations fileOperations,
			string logSource,
			ILogWriter logWriter)
			: base(title, webOperations, fileOperations, logSource, logWriter)
		{
			// The dictionary reference is kept, so the caller's later changes show here.
			CurrentVersions = currentVersions;
		}

		public IGroupedAvailableUpdates GroupedUpdates => (IGroupedAvailableUpdates)Updates;
		
		public Dictionary<string, Version> CurrentVersions { get; }
	}
}
