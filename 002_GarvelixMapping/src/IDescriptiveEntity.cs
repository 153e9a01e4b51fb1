/*
 * Declares a ToString overload that takes a formatting style and a service object.
 */
using System;

namespace Garvelix.Mapping
{
    public interface IDescriptiveEntity
    {
        String ToString(EntityInformationFormattingType formatting, object serviceProvider);
    }
}
