#!/usr/bin/env python3
"""A stand-in of the reader server (Python 3 standard library and the openssl command).

XML-RPC over HTTPS on 127.0.0.1 at /calmenia/control/xmlrpc, method names "<apiVersion>.<call>".
Each call takes no argument or one struct whose "requestDetails" is a JSON string, and answers a
struct whose "responseDetails" is a JSON string (an "errorDetails" object on error).
It keeps accounts, sessions, purchases and ownerships in memory (and in the JSON file named by
READER_SERVER_DATA, if set), builds its catalogue from the folders under books/ (each with a
book.json: title, engineId, engineVersion, optional price, tags, description, sample) and serves
their zips at /books/<folder>.zip. Google Play purchases can't be verified here: they end VOIDED.
Settings: READER_SERVER_PORT (8443), READER_SERVER_API_VERSION (v5), READER_SERVER_DATA, and
READER_SERVER_CERT (a path the certificate made at start is copied to, for clients to trust).
"""
import calendar, json, os, secrets, shutil, signal, ssl, struct, subprocess, sys, tempfile, threading, time, traceback, uuid, zipfile, zlib
from http.server import ThreadingHTTPServer
from xmlrpc.client import Fault
from xmlrpc.server import SimpleXMLRPCDispatcher, SimpleXMLRPCRequestHandler

HERE = os.path.dirname(os.path.abspath(__file__))
PORT = int(os.environ.get("READER_SERVER_PORT", "8443"))
API_VERSION = os.environ.get("READER_SERVER_API_VERSION", "v5")
DATA_FILE = os.environ.get("READER_SERVER_DATA")
XMLRPC_PATH = "/calmenia/control/xmlrpc"
PURCHASE_ERRORS = ["MANUALLY_CANCELLED", "SK_ERROR_UNKNOWN", "SK_ERROR_CLIENT_INVALID", "SK_ERROR_PAYMENT_CANCELLED",
                   "SK_ERROR_PAYMENT_INVALID", "SK_ERROR_PAYMENT_NOT_ALLOWED", "VERIFICATION_SERVER_NOT_REACHABLE",
                   "VERIFICATION_SERVER_NOT_AVAILABLE", "APP_STORE_VERIFICATION_FAILED", "APP_STORE_PRODUCT_CODE_MISMATCH",
                   "APP_STORE_TRANSACTION_EXISTS_FOR_SAME_USER", "APP_STORE_TRANSACTION_EXISTS_FOR_OTHER_USER",
                   "APP_STORE_ORIGINAL_TRANSACTION_EXISTS_FOR_OTHER_USER", "APP_STORE_ORIGINAL_TRANSACTION_DOES_NOT_EXIST",
                   "PRODUCT_ALREADY_PURCHASED", "INSUFFICIENT_BOOK_CREDITS"]
SUBSCRIPTION_ID, BOOK_LIST_ID = "product-subscription", "booklist-all"
LOCK = threading.Lock()
_last_stamp = 0


class ApiError(Exception):
    def __init__(self, code, message):
        super().__init__(message)
        self.code = code


def stamp():
    """A strictly rising whole-second clock, so "changed after T" never misses or repeats a record."""
    global _last_stamp
    _last_stamp = max(int(time.time()), _last_stamp + 1)
    return _last_stamp


def ts(t):
    return time.strftime("%Y-%m-%dT%H:%M:%S+0000", time.gmtime(t))


def parse_ts(s):
    try:
        return calendar.timegm(time.strptime(s, "%Y-%m-%dT%H:%M:%S+0000"))
    except (TypeError, ValueError):
        raise ApiError("INVALID_ARGUMENTS", "invalid timestamp %r" % (s,))


# ---- the catalogue, built from books/<folder>/book.json -------------------------------------

def build_catalogue(zip_dir):
    cat = {"products": {}, "books": {}, "revisions": {}, "bookLists": {}, "lists": {}, "slots": {}}
    books_dir = os.path.join(HERE, "books")
    folders = sorted(f for f in os.listdir(books_dir) if os.path.isfile(os.path.join(books_dir, f, "book.json")))
    for folder in folders:
        src = os.path.join(books_dir, folder)
        with open(os.path.join(src, "book.json")) as f:
            m = json.load(f)
        zip_path = os.path.join(zip_dir, folder + ".zip")
        installed = 0
        with zipfile.ZipFile(zip_path, "w", zipfile.ZIP_DEFLATED) as z:
            for root, _, files in os.walk(src):
                for name in sorted(files):
                    full = os.path.join(root, name)
                    if full != os.path.join(src, "book.json"):
                        z.write(full, os.path.join(folder, os.path.relpath(full, src)))
                        installed += os.path.getsize(full)
        book_id, product_id, t = "book-" + folder, "product-" + folder, stamp()
        price = str(m.get("price", "0"))
        desc = m.get("description", m["title"])
        tags = m.get("tags", "READING_LEVEL_1")
        common = {"name": m["title"], "shortDescription": desc, "longDescription": desc,
                  "smallThumbnailUrl": "/images/%s.png" % folder, "largeThumbnailUrl": "/images/%s.png" % folder,
                  "coverflowImageUrl": "/images/%s.png" % folder, "screenshotUrls": [],
                  "releaseDate": ts(t), "lastModifiedTime": t, "ageCategory": m.get("ageCategory", "ANY"), "tags": tags}
        revisions = {}
        for variant in ["FULL"] + (["SAMPLE"] if m.get("sample") else []):
            rev_id = "rev-%s-%s" % (folder, variant.lower())
            revisions[variant] = rev_id
            cat["revisions"][rev_id] = {
                "revisionId": rev_id, "revisionNumber": int(m.get("revision", 1)), "revisionString": str(m.get("revision", 1)),
                "releaseDate": ts(t), "releaseNotes": m.get("releaseNotes", ""), "bookApiVersion": int(m["engineVersion"]),
                "sizeOfZip": os.path.getsize(zip_path), "sizeOfInstalledZip": installed,
                "bookVariantBookEngine": m["engineId"], "bookId": book_id, "variant": variant, "zip": folder + ".zip"}
        cat["books"][book_id] = dict(common, bookId=book_id, revisions=revisions)
        product = dict(common, productId=product_id, productType="BOOK", bookId=book_id, price=price,
                       availableDistributionChannels=["ALL"])
        if price not in ("0", "0.00"):
            product["googlePlayStoreProductCode"] = product["appleAppStoreProductCode"] = "book." + folder
        cat["products"][product_id] = product
    t = stamp()
    all_books = list(cat["books"])
    book_products = list(cat["products"])
    cat["bookLists"][BOOK_LIST_ID] = {
        "bookListId": BOOK_LIST_ID, "bookIds": all_books, "name": "All books", "shortDescription": "Every book",
        "longDescription": "Every book in the store", "smallThumbnailUrl": "/images/all.png", "largeThumbnailUrl": "/images/all.png",
        "coverflowImageUrl": "/images/all.png", "screenshotUrls": [], "releaseDate": ts(t), "lastModifiedTime": t, "ageCategory": "ANY"}
    cat["products"][SUBSCRIPTION_ID] = {
        "productId": SUBSCRIPTION_ID, "productType": "BOOK_LIST_SUBSCRIPTION", "name": "All books, monthly",
        "shortDescription": "Read every book", "longDescription": "Read every book while subscribed",
        "smallThumbnailUrl": "/images/all.png", "largeThumbnailUrl": "/images/all.png", "coverflowImageUrl": "/images/all.png",
        "screenshotUrls": [], "releaseDate": ts(t), "lastModifiedTime": t, "availableDistributionChannels": ["ALL"],
        "googlePlayStoreProductCode": "subscription.all.monthly", "appleAppStoreProductCode": "subscription.all.monthly", "bookListId": BOOK_LIST_ID,
        "durationOfSubscriptionPeriod": 30, "price": "4.99"}
    for list_id, handle, ids in [("list-short", "PRODUCT_CATEGORY_SHORT|1|list-full", book_products),
                                 ("list-full", "PRODUCT_CATEGORY_FULL|1", book_products),
                                 ("list-subscriptions", "PURCHASABLE_SUBSCRIPTIONS|0", [SUBSCRIPTION_ID])]:
        cat["lists"][list_id] = {"curatedProductListId": list_id, "name": handle.split("|")[0].replace("_", " ").title(),
                                 "handle": handle, "productIds": ids, "lastModifiedTime": t}
    first = book_products[0] if book_products else None
    for slot_id, handle, product_id in [("slot-banner", "STORE_FRONT_PAGE_BANNER_NON_SUBSCRIBED_V2|1", first),
                                        ("slot-banner-subscribed", "STORE_FRONT_PAGE_BANNER_SUBSCRIBED_V2|1", first),
                                        ("slot-launch", "STORE_FRONT_APP_LAUNCH_MARKETING_IMAGE_NON_SUBSCRIBED|1", SUBSCRIPTION_ID),
                                        ("slot-launch-subscribed", "STORE_FRONT_APP_LAUNCH_MARKETING_IMAGE_SUBSCRIBED|1", None)]:
        slot = {"marketingSlotId": slot_id, "handle": handle, "lastModifiedTime": t, "smallImageUrl": "/images/%s.png" % slot_id,
                "largeImageUrl": "/images/%s.png" % slot_id, "upsellImageUrl": "/images/%s.png" % slot_id}
        if product_id:
            slot["productId"] = product_id
        cat["slots"][slot_id] = slot
    return cat


# ---- what the server keeps: accounts, sessions, purchases, ownerships ------------------------

def default_state(cat):
    book_products = [p for p in cat["products"] if p != SUBSCRIPTION_ID]
    promo = {"CREDITS5": {"credits": 5}, "READALL": {"productId": SUBSCRIPTION_ID},
             "OLDCODE": {"credits": 1, "expires": "2014-01-01T00:00:00+0000"}}
    if book_products:
        promo["FIRSTBOOK"] = {"productId": book_products[0]}
    return {"accounts": {"00000000-0000-0000-0000-000000000001": {
                "email": "reader@example.com", "password": "secret", "credits": 3, "usedPromoCodes": []}},
            "sessions": {}, "purchases": {}, "ownerships": {}, "promoCodes": promo, "readStatistics": []}


def save(state):
    if DATA_FILE:
        with open(DATA_FILE + ".tmp", "w") as f:
            json.dump(state, f, indent=1)
        os.replace(DATA_FILE + ".tmp", DATA_FILE)


class ReaderServer:
    def __init__(self, cat, state):
        self.cat, self.s = cat, state

    # -- helpers
    def _new_session(self, user):
        session_id = secrets.token_hex(16)
        self.s["sessions"][session_id] = {"user": user}
        return {"userUuid": user, "sessionId": session_id}

    def _user_of(self, args):
        session = self.s["sessions"].get(args.get("sessionId"))
        if session is None:
            raise ApiError("INVALID_SESSION", "unknown session")
        if session["user"] not in self.s["accounts"]:
            raise ApiError("UNKNOWN_USER_ACCOUNT", "the session's account no longer exists")
        return session["user"]

    def _account_by_email(self, email):
        if not isinstance(email, str) or "@" not in email or "." not in email.split("@")[-1]:
            raise ApiError("INVALID_EMAIL_ADDRESS", "invalid email address %r" % (email,))
        for user, account in self.s["accounts"].items():
            if (account.get("email") or "").lower() == email.lower():
                return user, account
        return None, None

    def _product(self, args):
        product = self.cat["products"].get(args.get("productId"))
        if product is None:
            raise ApiError("INVALID_ARGUMENTS", "unknown product %r" % (args.get("productId"),))
        return product

    def _purchase(self, user, args):
        p = self.s["purchases"].get(args.get("purchaseId"))
        if p is None or p["user"] != user:
            raise ApiError("INVALID_ARGUMENTS", "unknown purchase %r" % (args.get("purchaseId"),))
        return p

    def _add_purchase(self, user, product_id, state, kind, error=None, message=None):
        t = stamp()
        p = {"purchaseId": "purchase-" + uuid.uuid4().hex[:12], "productId": product_id, "state": state, "type": kind,
             "effectiveTransactionTimestamp": t, "lastModifiedTime": t, "user": user}
        if error:
            p["errorCode"], p["errorMessage"] = error, message
        self.s["purchases"][p["purchaseId"]] = p
        return p

    def _set_purchase_state(self, p, state, error=None, message=None):
        p["state"], p["lastModifiedTime"] = state, stamp()
        if error:
            p["errorCode"], p["errorMessage"] = error, message

    def _ownership_for(self, user, product):
        for o in self.s["ownerships"].values():
            if o["user"] == user and (o.get("bookId") == product.get("bookId") if product["productType"] == "BOOK"
                                      else o.get("bookListId") == product.get("bookListId")):
                return o
        return None

    def _owns(self, user, product):
        o = self._ownership_for(user, product)
        return o is not None and (o["ownershipType"] == "BOOK" or o.get("lastExpirationTime", 0) > time.time())

    def _grant(self, user, product, purchase):
        """Makes or extends the ownership a purchased product gives."""
        o, t = self._ownership_for(user, product), stamp()
        if o is None:
            o = {"ownershipId": "ownership-" + uuid.uuid4().hex[:12], "user": user, "purchaseId": purchase["purchaseId"]}
            if product["productType"] == "BOOK":
                o.update(ownershipType="BOOK", bookId=product["bookId"])
            else:
                o.update(ownershipType="BOOK_LIST_SUBSCRIPTION", bookListId=product["bookListId"])
            self.s["ownerships"][o["ownershipId"]] = o
        if product["productType"] != "BOOK":
            start = max(o.get("lastExpirationTime", 0), int(time.time()))
            o["lastExpirationTime"] = start + 86400 * product["durationOfSubscriptionPeriod"]
        o["lastPurchaseId"], o["lastModifiedTime"] = purchase["purchaseId"], t

    def _changed(self, records, args, id_key):
        since = parse_ts(args["lastModifiedTime"]) if "lastModifiedTime" in args else None
        out = {id_key: [r[id_key[:-1]] for r in records if since is None or r["lastModifiedTime"] > since]}
        if records:
            out["lastModifiedTime"] = ts(max(r["lastModifiedTime"] for r in records))
        return out

    def _details(self, table, args, ids_key, out_key, show=lambda r: r):
        ids = args.get(ids_key)
        if not isinstance(ids, list):
            raise ApiError("INVALID_ARGUMENTS", "%s must be an array" % ids_key)
        return {out_key: [show(table[i]) for i in ids if i in table]}

    def _mine(self, table, user):
        return {k: v for k, v in table.items() if v["user"] == user}

    # -- the API calls
    def createAndAuthenticateAnonymousAccount(self, args):
        user = str(uuid.uuid4())
        self.s["accounts"][user] = {"email": None, "password": None, "credits": 0, "usedPromoCodes": []}
        return self._new_session(user)

    def authenticateUserWithEmail(self, args):
        self._user_of(args)
        user, account = self._account_by_email(args.get("emailAddress"))
        if account is None:
            raise ApiError("UNKNOWN_USER_ACCOUNT", "no account for this email address")
        if account["password"] != args.get("password"):
            raise ApiError("INVALID_PASSWORD", "wrong password")
        return self._new_session(user)

    def upgradeAnonToLoginUser(self, args):
        user = self._user_of(args)
        if self._account_by_email(args.get("emailAddress"))[1] is not None:
            raise ApiError("USER_ACCOUNT_ALREADY_EXISTS", "an account with this email address exists")
        if not args.get("password"):
            raise ApiError("INVALID_PASSWORD", "the password is empty")
        account = self.s["accounts"][user]
        if account["email"] is not None:
            raise ApiError("INVALID_ARGUMENTS", "the account is not anonymous")
        account["email"], account["password"] = args["emailAddress"], args["password"]
        return self._new_session(user)

    def changeUserPassword(self, args):
        user = self._user_of(args)
        account = self.s["accounts"][user]
        owner, _ = self._account_by_email(args.get("emailAddress"))
        if owner != user:
            raise ApiError("UNKNOWN_USER_ACCOUNT", "the email address is not this session's account")
        if account["password"] != args.get("oldPassword"):
            raise ApiError("INVALID_PASSWORD", "wrong password")
        if not args.get("newPassword"):
            raise ApiError("INVALID_PASSWORD", "the new password is empty")
        account["password"] = args["newPassword"]
        return self._new_session(user)

    def resetUserPassword(self, args):
        self._user_of(args)
        user, account = self._account_by_email(args.get("emailAddress"))
        if account is None:
            raise ApiError("UNKNOWN_USER_ACCOUNT", "no account for this email address")
        account["password"] = secrets.token_urlsafe(8)
        print("reset password of %s: the new password would be mailed: %s" % (account["email"], account["password"]), flush=True)
        return {}

    def getChangedProducts(self, args):
        self._user_of(args)
        return self._changed(list(self.cat["products"].values()), args, "productIds")

    def getProductDetails(self, args):
        self._user_of(args)
        return self._details(self.cat["products"], args, "productIds", "productDetails",
                            lambda p: dict(p, lastModifiedTime=ts(p["lastModifiedTime"])))

    def getChangedCuratedProductLists(self, args):
        self._user_of(args)
        return self._changed(list(self.cat["lists"].values()), args, "curatedProductListIds")

    def getCuratedProductListDetails(self, args):
        self._user_of(args)
        return self._details(self.cat["lists"], args, "curatedProductListIds", "curatedProductListDetails",
                            lambda l: dict(l, lastModifiedTime=ts(l["lastModifiedTime"])))

    def getChangedMarketingSlots(self, args):
        self._user_of(args)
        return self._changed(list(self.cat["slots"].values()), args, "marketingSlotIds")

    def getMarketingSlotDetails(self, args):
        self._user_of(args)
        return self._details(self.cat["slots"], args, "marketingSlotIds", "marketingSlotDetails",
                            lambda s: dict(s, lastModifiedTime=ts(s["lastModifiedTime"])))

    def getChangedBooks(self, args):
        self._user_of(args)
        return self._changed(list(self.cat["books"].values()), args, "bookIds")

    def getBookDetails(self, args):
        self._user_of(args)
        category, platform = args.get("bookVariantDeviceCategory"), args.get("bookVariantPlatform")
        if category not in ("TABLET", "PHONE") or platform not in ("IOS", "ANDROID"):
            raise ApiError("INVALID_ARGUMENTS", "unknown device category or platform")

        def show(b):
            out = {k: v for k, v in b.items() if k != "revisions"}
            out["lastModifiedTime"] = ts(b["lastModifiedTime"])
            for variant, key in (("FULL", "latestFullRevision"), ("SAMPLE", "latestSampleRevision")):
                if variant in b["revisions"]:
                    rev = self.cat["revisions"][b["revisions"][variant]]
                    out[key] = {k: v for k, v in rev.items() if k not in ("bookId", "variant", "zip")}
                    out[key].update(bookVariantDeviceCategory=category, bookVariantPlatform=platform)
            return out
        return self._details(self.cat["books"], args, "bookIds", "bookDetails", show)

    def getChangedBookLists(self, args):
        self._user_of(args)
        return self._changed(list(self.cat["bookLists"].values()), args, "bookListIds")

    def getBookListDetails(self, args):
        self._user_of(args)
        return self._details(self.cat["bookLists"], args, "bookListIds", "bookListDetails",
                            lambda l: dict(l, lastModifiedTime=ts(l["lastModifiedTime"])))

    def getChangedUserPurchases(self, args):
        return self._changed(list(self._mine(self.s["purchases"], self._user_of(args)).values()), args, "purchaseIds")

    def getUserPurchaseDetails(self, args):
        return self._details(self._mine(self.s["purchases"], self._user_of(args)), args, "purchaseIds", "purchaseDetails",
                            lambda p: dict({k: v for k, v in p.items() if k not in ("user", "developerPayload")}, lastModifiedTime=ts(p["lastModifiedTime"]),
                                           effectiveTransactionTimestamp=ts(p["effectiveTransactionTimestamp"])))

    def getChangedUserOwnershipRecords(self, args):
        return self._changed(list(self._mine(self.s["ownerships"], self._user_of(args)).values()), args, "ownershipIds")

    def getUserOwnershipRecordDetails(self, args):
        def show(o):
            out = {k: v for k, v in o.items() if k != "user"}
            out["lastModifiedTime"] = ts(o["lastModifiedTime"])
            if "lastExpirationTime" in o:
                out["lastExpirationTime"] = ts(o["lastExpirationTime"])
            return out
        return self._details(self._mine(self.s["ownerships"], self._user_of(args)), args, "ownershipIds", "ownershipDetails", show)

    def initiateFreePurchase(self, args):
        user, product = self._user_of(args), self._product(args)
        if product.get("price") not in ("0", "0.00"):
            raise ApiError("NOT_A_FREE_PRODUCT", "the product is not free")
        if self._owns(user, product):
            p = self._add_purchase(user, product["productId"], "VOIDED", "FREE", "PRODUCT_ALREADY_PURCHASED", "already owned")
        else:
            p = self._add_purchase(user, product["productId"], "PURCHASED", "FREE")
            self._grant(user, product, p)
        return {"purchaseId": p["purchaseId"]}

    def initiateAmazonFpsPurchase(self, args):
        self._user_of(args)
        if not self._product(args).get("isFpsProduct"):
            raise ApiError("NOT_AN_APP_STORE_PURCHASABLE_PRODUCT", "the product is not sold through Amazon FPS")
        raise ApiError("PURCHASE_VERIFICATION_FAILURE", "Amazon FPS is not reachable from the stand-in")

    def cancelPendingFpsPurchase(self, args):
        p = self._purchase(self._user_of(args), args)
        if p["state"] != "PENDING" or p["type"] != "AMAZON_FPS_PURCHASE":
            raise ApiError("NOT_AN_APP_STORE_CANCELLABLE_PURCHASE", "not a pending Amazon FPS purchase")
        self._set_purchase_state(p, "CANCELLED", "MANUALLY_CANCELLED", "cancelled")
        return {}

    def initiateGooglePlayStorePurchase(self, args):
        user, product = self._user_of(args), self._product(args)
        if not product.get("googlePlayStoreProductCode"):
            raise ApiError("NOT_AN_APP_STORE_PURCHASABLE_PRODUCT", "the product is not sold through Google Play")
        for p in self._mine(self.s["purchases"], user).values():
            if p["productId"] == product["productId"] and p["state"] in ("PENDING", "VERIFYING"):
                raise ApiError("PURCHASE_IN_PROGRESS", "a purchase of this product is in progress")
        p = self._add_purchase(user, product["productId"], "PENDING", "GOOGLE_PLAY_STORE")
        p["developerPayload"] = secrets.token_hex(16)
        return {"purchaseId": p["purchaseId"], "purchaseDeveloperPayload": p["developerPayload"]}

    def cancelGooglePlayStorePurchase(self, args):
        p = self._purchase(self._user_of(args), args)
        if p["state"] != "PENDING" or p["type"] != "GOOGLE_PLAY_STORE":
            raise ApiError("NOT_AN_APP_STORE_CANCELLABLE_PURCHASE", "not a pending Google Play purchase")
        if args.get("reasonCode") not in PURCHASE_ERRORS:
            raise ApiError("INVALID_ARGUMENTS", "unknown reason code %r" % (args.get("reasonCode"),))
        self._set_purchase_state(p, "CANCELLED", args["reasonCode"], args.get("reasonMessage") or "")
        return {}

    def verifyGooglePlayStorePurchase(self, args):
        p = self._purchase(self._user_of(args), args)
        if p["state"] != "PENDING" or p["type"] != "GOOGLE_PLAY_STORE":
            raise ApiError("NOT_AN_APP_STORE_VERIFIABLE_PURCHASE", "not a pending Google Play purchase")
        # The stand-in holds no Google Play key, so no signature can be verified: the purchase is refused.
        self._set_purchase_state(p, "VOIDED", "APP_STORE_VERIFICATION_FAILED", "the stand-in server cannot verify Google Play purchases")
        return {}

    def retryGooglePlayStorePurchaseVerification(self, args):
        p = self._purchase(self._user_of(args), args)
        if p["state"] != "VERIFICATION_TIMED_OUT":
            raise ApiError("NOT_AN_APP_STORE_VERIFICATION_TIMED_OUT_PURCHASE", "the purchase's verification did not time out")
        self._set_purchase_state(p, "VOIDED", "APP_STORE_VERIFICATION_FAILED", "the stand-in server cannot verify Google Play purchases")
        return {}

    def cancelGooglePlayStoreSubscription(self, args):
        user, product = self._user_of(args), self._product(args)
        if product["productType"] == "BOOK":
            raise ApiError("NOT_A_SUBSCRIPTION_PRODUCT", "the product is not a subscription")
        o = self._ownership_for(user, product)
        if o is None:
            raise ApiError("NO_USER_OWNERSHIP_RECORD", "no subscription to cancel")
        last = self.s["purchases"].get(o.get("lastPurchaseId"))
        if last is None or last["type"] != "GOOGLE_PLAY_STORE":
            raise ApiError("NO_PREVIOUS_PURCHASE", "the subscription was not bought through Google Play")
        return {}

    def requestBookDataDownload(self, args):
        user = self._user_of(args)
        rev = self.cat["revisions"].get(args.get("bookRevisionId"))
        if rev is None:
            raise ApiError("INVALID_ARGUMENTS", "unknown book revision %r" % (args.get("bookRevisionId"),))
        if rev["variant"] == "FULL":
            book_product = next(p for p in self.cat["products"].values() if p.get("bookId") == rev["bookId"])
            if not (self._owns(user, book_product) or self._owns(user, self.cat["products"][SUBSCRIPTION_ID])):
                raise ApiError("NO_USER_OWNERSHIP_RECORD", "the book is not owned")
        return {"bookDataUrl": "/books/" + rev["zip"]}

    def getUserCreditBalance(self, args):
        return {"creditBalance": self.s["accounts"][self._user_of(args)]["credits"]}

    def uploadBookReadStatistics(self, args):
        user = self._user_of(args)
        records = args.get("readStatistics")
        if not isinstance(records, list) or not all(isinstance(r, dict) for r in records):
            raise ApiError("INVALID_ARGUMENTS", "readStatistics must be an array of objects")
        self.s["readStatistics"].extend(dict(r, user=user) for r in records)
        print("read statistics: %d record(s) from %s" % (len(records), user), flush=True)
        return {}

    def applyPromoCode(self, args):
        user = self._user_of(args)
        account, code = self.s["accounts"][user], args.get("promoCode")
        promo = self.s["promoCodes"].get(code)
        if promo is None:
            raise ApiError("INVALID_PROMO_CODE", "unknown promo code")
        if "expires" in promo and parse_ts(promo["expires"]) < time.time():
            raise ApiError("PROMO_CODE_EXPIRED", "the promo code has expired")
        if code in account["usedPromoCodes"]:
            raise ApiError("PROMO_CODE_ALREADY_USED", "the promo code was already used")
        out = {}
        if "productId" in promo:
            product = self.cat["products"][promo["productId"]]
            if product["productType"] == "BOOK" and self._owns(user, product):
                raise ApiError("PROMO_CODE_NOT_ALLOWED", "the promo code's book is already owned")
            p = self._add_purchase(user, product["productId"], "PURCHASED", "PROMO_CODE")
            self._grant(user, product, p)
            out["purchaseId"] = p["purchaseId"]
        account["credits"] += promo.get("credits", 0)
        account["usedPromoCodes"].append(code)
        return out


# ---- the HTTPS front ------------------------------------------------------------------------

def png_1x1():
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", 1, 1, 8, 6, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(b"\x00\xc0\xc0\xc0\xff")) + chunk(b"IEND", b""))


class Handler(SimpleXMLRPCRequestHandler):
    rpc_paths = (XMLRPC_PATH,)
    protocol_version = "HTTP/1.1"

    def base_url(self):
        return "https://" + self.headers.get("Host", "127.0.0.1:%d" % PORT)

    def _dispatch(self, method, params):
        version, _, name = method.partition(".")
        api = self.server.api
        call = getattr(api, name) if name in type(api).__dict__ and not name.startswith("_") else None
        if call is None:
            raise Fault(404, "unknown method %s" % method)
        try:
            if version != API_VERSION:
                raise ApiError("SERVER_API_VERSION_NO_LONGER_SUPPORTED", "API version %s is not served (this server: %s)" % (version, API_VERSION))
            if not params:
                args = {}
            elif len(params) == 1 and isinstance(params[0], dict) and isinstance(params[0].get("requestDetails"), str):
                try:
                    args = json.loads(params[0]["requestDetails"])
                except ValueError:
                    raise ApiError("INVALID_JSON_DATA", "requestDetails is not JSON")
                if not isinstance(args, dict):
                    raise ApiError("INVALID_JSON_DATA", "requestDetails is not a JSON object")
            else:
                raise ApiError("INVALID_ARGUMENTS", "expected no argument or one struct with a requestDetails string")
            with LOCK:
                result = call(args)
                save(api.s)
            # Book and image URLs are kept as paths and answered on the host the client called.
            text = json.dumps(result)
            for prefix in ("/books/", "/images/"):
                text = text.replace('"' + prefix, '"' + self.base_url() + prefix)
            return {"responseDetails": text}
        except ApiError as e:
            print("%s -> %s: %s" % (method, e.code, e), flush=True)
            result = {"errorDetails": {"errorCode": e.code, "errorMessage": str(e)}}
        except Exception as e:
            traceback.print_exc()
            result = {"errorDetails": {"errorCode": "INTERNAL_SERVER_ERROR", "errorMessage": repr(e)}}
        return {"responseDetails": json.dumps(result)}

    def report_404(self):
        # send_error closes the connection, so an unread request body is never taken for the next request.
        self.send_error(404)

    def do_GET(self):
        path = self.path.split("?")[0]
        body, kind = None, "application/octet-stream"
        if path.startswith("/books/") and path.endswith(".zip"):
            zip_path = os.path.join(self.server.zip_dir, os.path.basename(path))
            if os.path.isfile(zip_path):
                with open(zip_path, "rb") as f:
                    body, kind = f.read(), "application/zip"
        elif path.startswith("/images/") and path.endswith(".png"):
            cover = os.path.join(HERE, "books", os.path.basename(path)[:-4], "cover.png")
            body, kind = (open(cover, "rb").read() if os.path.isfile(cover) else png_1x1()), "image/png"
        if body is None:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


class Server(ThreadingHTTPServer, SimpleXMLRPCDispatcher):
    def __init__(self, addr, api, zip_dir):
        ThreadingHTTPServer.__init__(self, addr, Handler)
        SimpleXMLRPCDispatcher.__init__(self, allow_none=True, encoding="utf-8")
        self.api, self.zip_dir, self.logRequests = api, zip_dir, False


def main():
    work = tempfile.mkdtemp(prefix="reader-server-")
    cert, key = os.path.join(work, "cert.pem"), os.path.join(work, "key.pem")
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "30", "-keyout", key, "-out", cert,
                    "-subj", "/CN=127.0.0.1", "-addext", "subjectAltName=IP:127.0.0.1,DNS:localhost"],
                   check=True, stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)
    cat = build_catalogue(work)
    state = default_state(cat)
    if DATA_FILE and os.path.isfile(DATA_FILE):
        with open(DATA_FILE) as f:
            state.update(json.load(f))
    server = Server(("127.0.0.1", PORT), ReaderServer(cat, state), work)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    # The handshake runs in each request's thread, so a silent client can't hold up the others.
    server.socket = context.wrap_socket(server.socket, server_side=True, do_handshake_on_connect=False)
    if os.environ.get("READER_SERVER_CERT"):
        shutil.copyfile(cert, os.environ["READER_SERVER_CERT"])
    print("reader server stand-in: https://localhost:%d%s (API %s), %d book(s), certificate %s"
          % (PORT, XMLRPC_PATH, API_VERSION, len(cat["books"]), os.environ.get("READER_SERVER_CERT") or cert), flush=True)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass
    finally:
        shutil.rmtree(work, ignore_errors=True)


if __name__ == "__main__":
    main()
