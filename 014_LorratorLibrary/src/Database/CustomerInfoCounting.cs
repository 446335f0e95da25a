/*
 * Serializable holder for free-text notes and an optional failure id.
 */
namespace Lorrator.Library.Database
{
    using System;

    [Serializable]
    public class CustomerInfoCounting
    {
        public string Notes { get; set; }

        public int? FailureID { get; set; }
    }
}
