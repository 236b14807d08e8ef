/*
 * Holds one account per account type, all created from settings at construction, and stores them
 * as a versioned binary block. Save writes the version, the account count, then for each account
 * its type code, payload length and payload. Load reads the same layout, hands each payload to the
 * matching account and skips records of unknown types by their length.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Qualefen.Toolbox.Accounts {
    public sealed class AccountManager : IDisposable {
	// Versions:
	// 1	Initial

	private const int s_currentVersion = 1;

	private readonly Dictionary<AccountType, Account> m_accounts = new Dictionary<AccountType, Account>();

	public AccountManager() {
	    m_accounts[AccountType.QualefenLive] = new QualefenLiveAccount(new Uri(Properties.Settings.Default.QualefenLiveServer), new Uri(Properties.Settings.Default.QualefenLiveWeb));
	    m_accounts[AccountType.YouTube] = new YouTubeAccount();
	}

	public void Dispose() {
	    Dispose(true);
	    GC.SuppressFinalize(this);
	}

	private void Dispose(Boolean disposing) {
	    if (disposing) {
		foreach (Account account in m_accounts.Values) {
		    account.Dispose();
		}
		m_accounts.Clear();
	    }
	}

	public Account GetAccount(AccountType type) {
	    Account result = null;
	    // Leaves null when the type has no registered account.
	    m_accounts.TryGetValue(type, out result);
	    return result;
	}

	public void Load(BinaryReader reader) {
	    Int32 version = reader.ReadInt32();

	    if (version != s_currentVersion) {
		throw new InvalidOperationException("Invalid persistence version");
	    }

	    Int32 count = reader.ReadInt32();
	    for (Int32 i = 0; i < count; i++) {
		AccountType type = (AccountType)reader.ReadInt32();
		Int32 length = reader.ReadInt32();

		Account account = null;
		if (m_accounts.TryGetValue(type, out account)) {
		    // The account's Load must consume exactly the recorded length, or later records are
		    // misread.
		    account.Load(reader);
		} else {
		    // Skipping by length needs a seekable base stream.
		    reader.BaseStream.Position += length;
		}
	    }
	}

	public void Save(BinaryWriter writer) {
	    writer.Write(s_currentVersion);
	    writer.Write(m_accounts.Count);

	    foreach (Account account in m_accounts.Values) {
		writer.Write((Int32)account.Type);

		// The payload is buffered so that its length can be written before it.
		using (MemoryStream stream = new MemoryStream()) {
		    using (BinaryWriter binaryWriter = new BinaryWriter(stream)) {
			account.Save(binaryWriter);
			writer.Write((Int32)stream.Length);
			stream.Position = 0;
			stream.WriteTo(writer.BaseStream);
		    }
		}
	    }
	}
    }
}
