/*
 * Handles an expiring book-list subscription without showing any native UI. Creating the popup
 * finds the reader's ownership record for the product's book list and marks it EXPIRED. It then
 * sends a subscription-ownership-changed notification and starts a coroutine that ends after one
 * frame. The exit mode is reported as DISMISSED in every case.
 */
using System;
using System.Collections;
using UnityEngine;

public class NativeInteropSubscriptionExpirationPopupFactory : ISubscriptionExpirationPopupFactory
{
    private class SubscriptionExpirationPopup : ISubscriptionExpirationPopup
    {
        private ImprovedCoroutine waitForPopupDoneCoroutine;

        public SubscriptionExpirationPopup(NativeInteropSubscriptionExpirationPopupFactory subscriptionExpirationPopupFactory, CoroutineManager coroutineManager, RDProduct expiringSubscriptionProduct)
        {
            // Only book-list subscription products are accepted; any other product type throws
            // before reader data is touched.
            if (expiringSubscriptionProduct.productType != EnumTypes.ProductType.BOOK_LIST_SUBSCRIPTION)
            {
                throw new ArgumentException("Cannot create subscription expiration popup for a non-book-list-subscription product");
            }

            RDOwnership expiringSubscriptionOwnership = null;
            // A linear scan of all ownership records; the first record of subscription type whose
            // bookListId matches is used.
            foreach (RDOwnership ownership in subscriptionExpirationPopupFactory.readerData.ownershipCollection.Values)
            {
                if (ownership.ownershipType == EnumTypes.OwnershipType.BOOK_LIST_SUBSCRIPTION && ownership.bookListId == expiringSubscriptionProduct.bookListId)
                {
                    expiringSubscriptionOwnership = ownership;
                    break;
                }
            }
            // A product with no matching ownership record is rejected, so no state change or
            // notification happens in that case.
            if (expiringSubscriptionOwnership == null)
            {
                throw new ArgumentException("Cannot create subscription expiration popup for a book-list-subscription product that does not have a corresponding book-list-subscription ownership record");
            }
            // The ownership record is changed in place, before the notification, so listeners see
            // the EXPIRED state.
            expiringSubscriptionOwnership.subscriptionExpirationState = SubscriptionExpirationState.EXPIRED;
            subscriptionExpirationPopupFactory.readerData.readerDataChangedNotification.sendCurrentSubscriptionOwnershipChangedNotification(expiringSubscriptionOwnership);
            waitForPopupDoneCoroutine = coroutineManager.StartImprovedCoroutine(this.WaitForPopupDoneEnumerator());
        }

        public Coroutine UnityCoroutine
        {
            get
            {
                return waitForPopupDoneCoroutine.UnityCoroutine;
            }
        }

        public SubscriptionExpirationPopupExitMode GetExitMode()
        {
            // No user choice exists here, so the exit mode is fixed.
            return SubscriptionExpirationPopupExitMode.DISMISSED;
        }

        /// <summary>
        /// Yields once, so a caller waiting on UnityCoroutine resumes one frame later.
        /// </summary>
        private IEnumerator WaitForPopupDoneEnumerator()
        {
            yield return null;
        }
    }

    /// <summary>
    /// Shared reader state that supplies the ownership records and the change notifier.
    /// </summary>
    private ReaderData readerData;

    public NativeInteropSubscriptionExpirationPopupFactory(ReaderData readerData)
    {
        this.readerData = readerData;
    }

    public ISubscriptionExpirationPopup CreatePopup(CoroutineManager coroutineManager, RDProduct expiringSubscriptionProduct)
    {
        return new SubscriptionExpirationPopup(this, coroutineManager, expiringSubscriptionProduct);
    }
}
