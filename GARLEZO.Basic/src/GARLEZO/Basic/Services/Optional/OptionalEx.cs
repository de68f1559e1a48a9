/*
 * Applies a batch of settings changes: the callback edits a non-current copy, which is then merged
 * into the shared instance and saved.
 */
namespace GARLEZO.Basic.Services.Optional
{
    using System;

    public static class OptionalEx
    {
        public static void ChangeProperties<TOptional>(this TOptional option, Action<TOptional> callback) where TOptional : Optional<TOptional>, IOptionalItem, new()
        {
            var copyOption = option.CopyEditObject();
            callback(copyOption);
            copyOption.SaveToCurrent();
        }
    }
}
