/*
 * Marker attribute with no members, for scene validation tests.
 */
using System;

namespace Tests.SceneValidation
{
    public class TestNullGameObjectReferencesAttribute : Attribute
    {
        public TestNullGameObjectReferencesAttribute()
        {
        }
    }
}
