/*
 * Adds no overrides and inherits every member of BaseAnalyticsController unchanged.
 */
using UnityEngine;

public class FirebaseAnalyticsController : BaseAnalyticsController
{
}
