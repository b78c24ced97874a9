/*
 * Three outcomes, Success, NotAvailable and Error, as a plain enum.
 */
using UnityEngine;

namespace SWorker
{
    public enum SocialWorkerResult
    {
        Success, NotAvailable, Error
    }

}
