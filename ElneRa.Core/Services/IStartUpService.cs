/*
 * Declares startup checks on a tag file: validity, allowed tags, and loading or checking with a
 * password.
 */
using System.Collections.Generic;

namespace ElneRa.Core.Services
{
    public interface IStartUpService
    {
        bool HasBeenSetAndIsValid { get; }
        bool HasAllTags { get; }
        IEnumerable<string> AllowedTags { get; }
        bool LoadAndVerifyTagFile(string fileDialogFileName, string password);
        bool CheckPassword(string password);
    }
}
