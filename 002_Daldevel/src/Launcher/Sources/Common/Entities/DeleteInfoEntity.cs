/*
 * Result of a delete that starts as an error with an empty message; the SaveResult constructor is
 * the only one that can report another outcome.
 */
using Daldevel.Launcher.Sources.Common.Enums;
using System;

namespace Daldevel.Launcher.Sources.Common.Entities
{
    [Serializable]
    public class DeleteInfoEntity : BaseResultEntity
    {
        public DeleteInfoEntity()
        {
            ErrorMessage = string.Empty;
            Result = SaveResult.Error;
        }

        public DeleteInfoEntity(string errorMessage)
            : this()
        {
            Result = SaveResult.Error;
            ErrorMessage = errorMessage;
        }

        public DeleteInfoEntity(SaveResult result)
            : this()
        {
            Result = result;
        }
    }
}
