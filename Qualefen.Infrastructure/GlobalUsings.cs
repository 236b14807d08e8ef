// The update classes name Severity, ILogWriter, VersionHelper and the BinaryReader/BinaryWriter
// DateTime extensions without importing them in every file.
global using Qualefen.Infrastructure.Logging;
global using static DordaVio.DateTimeExtensions;
global using VersionHelper = DordaVio.VersionInfoHelper;
