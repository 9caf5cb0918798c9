/*
 * String-keyed dictionary holding values of any type; adds no members.
 */
using System.Collections.Generic;

#pragma warning disable 1591


public class ValuesMap : Dictionary<string, object> {}
