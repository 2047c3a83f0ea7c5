/*
 * Named label with a Guid identity; each new tag gets a fresh Guid and an empty name.
 */
using System;

namespace Zensalor.Core
{
    public class Tag
    {
        public Tag()
        {
            this.Name = string.Empty;
            this.Id = Guid.NewGuid();
        }

        public string Name { get; set; }
        public Guid Id { get; set; }
    }
}
