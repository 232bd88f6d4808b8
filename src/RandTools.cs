/*
 * Links Rand instances to component identifiers through the Rand registry. DiscoverRandoms reports
 * each parented Rand to a callback along with its owner's identifier. SeedRandom finds a component
 * by identifier, uses reflection to look for a field of type Rand, and re-initialises it with the
 * given seed and its existing parent. A seed given for an identifier thus reaches the Rand that
 * DiscoverRandoms reported under it.
 */
using UnityEngine;
using System.Reflection;

public class RandTools
{
    public delegate void RandomCB(string identifier, Rand random);

    public static void DiscoverRandoms(RandomCB cb)
    {
        string identifier;
        foreach (Rand random in Rand.m_all)
        {
            MonoBehaviour parentA = random.parent;
            if (parentA != null)
            {
                // Rands whose owner yields no identifier are skipped without a message.
                if (ComponentIdentifier.GenerateComponentIdentifier(parentA, out identifier))
                {
                    cb(identifier, random);
                }
            }
            else
            {
                Debug.LogError("RandTools.DiscoverRandoms - Random has not been initialised with a parent therefore cannot be serialised");
            }
        }
    }

    public static bool SeedRandom(string identifier, int seed)
    {
        bool seeded = false;
        Component componentA = ComponentIdentifier.FindComponent(identifier, false, false);
        System.Type randType = typeof(Rand);
        if (componentA != null)
        {
            // Private fields declared in base classes are not returned by GetFields, so a Rand
            // stored there is not found.
            FieldInfo[] fields = componentA.GetType().GetFields(BindingFlags.Instance|BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.FlattenHierarchy);
            foreach (FieldInfo fieldA in fields)
            {
                // Exact type match: fields typed as BasicRand or as a subclass of Rand are
                // ignored.
                if (fieldA.FieldType == randType)
                {
                    // Only the first Rand field reached is seeded; each later one just logs an
                    // error.
                    if (seeded)
                    {
                        Debug.LogError("Currently don't support multiple Rands per script");
                    }
                    else
                    {
                        Rand random = (Rand)fieldA.GetValue(componentA);
                        if (random != null && random.parent != null)          // Do it this way so it works in the editor too
                        {
                            // Uses Rand.Init(parent, seed); if this Rand has already produced
                            // values, the base class logs its dirty warning.
                            random.Init(random.parent, seed);
                            seeded = true;
                        }
                        else
                        {
                            Debug.LogError("Seeding a Rand which has not been initialised. Seed will be lost when it is later initialised");
                        }
                    }
                }
            }
        }
        else
        {
            Debug.LogWarning("Looks like there are none unique names causing issues finding what we want");
        }
        // True only when a Rand field was found and re-seeded.
        return seeded;
    }
}
