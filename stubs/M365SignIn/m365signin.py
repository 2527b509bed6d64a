#!/usr/bin/env python3
# Stand-in for Microsoft Entra ID sign-in (login.microsoftonline.com) and the part of Microsoft Graph
# (graph.microsoft.com) that QuavaVex calls. Not the real services: a small HTTPS server on loopback that
# answers MSAL / Azure.Identity / Graph SDK requests from the registrations in apps.json and in its state
# folder, and lists the mailboxes of the EWS stand-in's outlook.office365.com folder as Graph users.
import base64, hashlib, hmac, json, os, secrets, ssl, string, sys, threading, time, uuid
from datetime import datetime, timezone, timedelta
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs, urlencode

HERE = os.path.dirname(os.path.abspath(__file__))
APPS_FILE = os.environ.get("M365_SIGNIN_APPS", os.path.join(HERE, "apps.json"))
STATE = os.environ.get("M365_SIGNIN_STATE", "/var/lib/m365signin")
REGISTERED = os.path.join(STATE, "registered.json")
LOGIN, GRAPH = "login.microsoftonline.com", "graph.microsoft.com"
LOCK = threading.Lock()
NS = uuid.UUID("6f1c2b1e-8d4a-4c55-9a36-2f1e0c7d9b10")

# The resources a token can be asked for, with the application roles that can be granted on them.
RESOURCES = [
    {"appId": "00000003-0000-0000-c000-000000000000", "uri": "https://graph.microsoft.com",
     "displayName": "Microsoft Graph", "appRoles": {
         "User.Read.All": "df021288-bdef-4463-88db-98f22de89214",
         "Directory.Read.All": "7ab1d382-f21e-4acd-a863-ba3e13f7da61",
         "Application.ReadWrite.All": "1bfefb4e-e0b5-418b-a88f-73c46d2cc8e9",
         "AppRoleAssignment.ReadWrite.All": "06b708a9-e830-4db3-a914-8e69da51d44f"}},
    {"appId": "00000002-0000-0ff1-ce00-000000000000", "uri": "https://outlook.office365.com",
     "displayName": "Office 365 Exchange Online", "appRoles": {
         "full_access_as_app": "dc890d15-9560-4a4c-9b7f-a736ec74ec40"}},
]


def sid(kind, key):
    """Stable object id for something that has no stored id."""
    return str(uuid.uuid5(NS, kind + ":" + key.lower()))


def resource_sp(res):
    return {"id": sid("sp", res["appId"]), "appId": res["appId"], "displayName": res["displayName"],
            "servicePrincipalNames": [res["uri"], res["appId"]],
            "appRoles": [{"id": rid, "value": v, "displayName": v, "allowedMemberTypes": ["Application"],
                          "isEnabled": True} for v, rid in res["appRoles"].items()]}


def load_json(path, default):
    try:
        with open(path) as f:
            return json.load(f)
    except FileNotFoundError:
        return default


def config():
    cfg = load_json(APPS_FILE, {})
    reg = load_json(REGISTERED, {"apps": []})
    return cfg.get("tenants", []), cfg.get("apps", []) + reg["apps"], cfg.get("admins", []), reg


def save_registered(reg):
    os.makedirs(STATE, exist_ok=True)
    tmp = REGISTERED + ".tmp"
    with open(tmp, "w") as f:
        json.dump(reg, f, indent=2)
    os.replace(tmp, REGISTERED)


def find_tenant(tenants, name):
    for t in tenants:
        if name.lower() in (t["id"].lower(), t.get("domain", "").lower()):
            return t
    return None


def app_sp_id(app):
    return app.get("servicePrincipalId") or sid("sp", app["appId"])


def signing_key():
    path = os.path.join(STATE, "signing.key")
    with LOCK:
        if not os.path.exists(path):
            os.makedirs(STATE, exist_ok=True)
            with open(path, "wb") as f:
                f.write(secrets.token_bytes(32))
        with open(path, "rb") as f:
            return f.read()


def b64u(data):
    return base64.urlsafe_b64encode(data).rstrip(b"=").decode()


def make_token(claims):
    head = b64u(json.dumps({"typ": "JWT", "alg": "HS256"}).encode())
    body = b64u(json.dumps(claims).encode())
    sig = hmac.new(signing_key(), (head + "." + body).encode(), hashlib.sha256).digest()
    return head + "." + body + "." + b64u(sig)


def read_token(token):
    """Claims of a token this server issued, or None."""
    try:
        head, body, sig = token.split(".")
        want = hmac.new(signing_key(), (head + "." + body).encode(), hashlib.sha256).digest()
        if not hmac.compare_digest(b64u(want), sig):
            return None
        return json.loads(base64.urlsafe_b64decode(body + "=" * (-len(body) % 4)))
    except Exception:
        return None


def mailbox_root():
    # Layout and variable of the EWS stand-in (stubs/Microsoft.Exchange.WebServices/README.md).
    data = os.environ.get("QUAVAVEX_EWS_DATA") or os.path.join(os.path.expanduser("~"), ".quavavex-ews")
    return os.path.join(data, "outlook.office365.com")


def mailboxes():
    root = mailbox_root()
    names = sorted(n for n in os.listdir(root) if "@" in n and os.path.isdir(os.path.join(root, n))) \
        if os.path.isdir(root) else []
    return [{"id": sid("user", n), "displayName": n.split("@")[0], "mail": n, "userPrincipalName": n}
            for n in names]


def now():
    return int(time.time())


class Refused(Exception):
    def __init__(self, status, body):
        self.status, self.body = status, body


def aad_error(status, error, code, text):
    ts = datetime.now(timezone.utc).strftime("%Y-%m-%d %H:%M:%SZ")
    return Refused(status, {"error": error, "error_description": "%s: %s Trace ID: %s Correlation ID: %s Timestamp: %s"
                            % (code, text, uuid.uuid4(), uuid.uuid4(), ts),
                            "error_codes": [int(code[6:])], "timestamp": ts})


def graph_error(status, code, message):
    return Refused(status, {"error": {"code": code, "message": message, "innerError": {
        "date": datetime.now(timezone.utc).strftime("%Y-%m-%dT%H:%M:%S"), "request-id": str(uuid.uuid4())}}})


# ---------------------------------------------------------------- login.microsoftonline.com

def instance_discovery(query):
    endpoint = query.get("authorization_endpoint", [""])[0]
    if endpoint and urlsplit(endpoint).hostname != LOGIN:
        raise Refused(400, {"error": "invalid_instance",
                            "error_description": "AADSTS50049: Unknown or invalid instance."})
    tenant = (urlsplit(endpoint).path.strip("/").split("/") or ["common"])[0] or "common"
    return 200, {"tenant_discovery_endpoint": "https://%s/%s/v2.0/.well-known/openid-configuration" % (LOGIN, tenant),
                 "api-version": "1.1",
                 "metadata": [{"preferred_network": LOGIN, "preferred_cache": "login.windows.net",
                               "aliases": [LOGIN, "login.windows.net", "login.microsoft.com", "sts.windows.net"]}]}


def openid_configuration(tenant):
    tenants = config()[0]
    if tenant not in ("common", "organizations", "consumers"):
        t = find_tenant(tenants, tenant)
        if t is None:
            raise aad_error(400, "invalid_tenant", "AADSTS90002", "Tenant '%s' not found. Check to make sure you "
                            "have the correct tenant ID and are signing into the correct cloud." % tenant)
        tenant = t["id"]
    base = "https://%s/%s" % (LOGIN, tenant)
    return 200, {"token_endpoint": base + "/oauth2/v2.0/token",
                 "token_endpoint_auth_methods_supported": ["client_secret_post", "client_secret_basic"],
                 "jwks_uri": base + "/discovery/v2.0/keys",
                 "response_modes_supported": ["query", "fragment", "form_post"],
                 "subject_types_supported": ["pairwise"], "id_token_signing_alg_values_supported": ["RS256"],
                 "response_types_supported": ["code", "id_token", "code id_token", "id_token token"],
                 "scopes_supported": ["openid", "profile", "email", "offline_access"],
                 "issuer": "https://%s/%s/v2.0" % (LOGIN, "{tenantid}" if tenant in ("common", "organizations", "consumers") else tenant),
                 "request_uri_parameter_supported": False, "userinfo_endpoint": "https://graph.microsoft.com/oidc/userinfo",
                 "authorization_endpoint": base + "/oauth2/v2.0/authorize",
                 "device_authorization_endpoint": base + "/oauth2/v2.0/devicecode",
                 "http_logout_supported": True, "frontchannel_logout_supported": True,
                 "end_session_endpoint": base + "/oauth2/v2.0/logout",
                 "claims_supported": ["sub", "iss", "aud", "exp", "iat", "nonce", "name", "tid", "ver", "oid"],
                 "kerberos_endpoint": base + "/kerberos", "tenant_region_scope": "EU",
                 "cloud_instance_name": "microsoftonline.com", "cloud_graph_host_name": "graph.windows.net",
                 "msgraph_host": GRAPH, "rbac_url": "https://pas.windows.net"}


def resource_of(scope):
    """(resource, permission) of one scope; bare names are Graph permissions."""
    for res in RESOURCES:
        for prefix in (res["uri"] + "/", res["appId"] + "/"):
            if scope.lower().startswith(prefix.lower()):
                return res, scope[len(prefix):]
    if "://" in scope or "/" in scope:
        return None, scope
    return RESOURCES[0], scope


def token(tenant_name, form):
    tenants, apps, admins, _ = config()
    tenant = find_tenant(tenants, tenant_name)
    if tenant is None:
        raise aad_error(400, "invalid_request", "AADSTS90002", "Tenant '%s' not found. Check to make sure you have "
                        "the correct tenant ID and are signing into the correct cloud." % tenant_name)
    grant = form.get("grant_type", "")
    client_id = form.get("client_id", "")
    app = next((a for a in apps if a["appId"].lower() == client_id.lower()
                and find_tenant(tenants, a["tenant"]) is tenant), None)
    if app is None:
        raise aad_error(400, "unauthorized_client", "AADSTS700016", "Application with identifier '%s' was not found "
                        "in the directory '%s'. This can happen if the application has not been installed by the "
                        "administrator of the tenant or consented to by any user in the tenant. You may have sent "
                        "your authentication request to the wrong tenant." % (client_id, tenant.get("displayName", tenant["id"])))
    scopes = form.get("scope", "").split()
    if not scopes:
        raise aad_error(400, "invalid_request", "AADSTS900144", "The request body must contain the following parameter: 'scope'.")
    claims = {"iss": "https://sts.windows.net/%s/" % tenant["id"], "iat": now(), "nbf": now(), "exp": now() + 3599,
              "tid": tenant["id"], "appid": app["appId"], "ver": "1.0"}
    if grant == "client_credentials":
        secret = form.get("client_secret")
        if secret is None:
            raise aad_error(401, "invalid_client", "AADSTS7000216", "'client_assertion', 'client_secret' or "
                            "'request' is required for the 'client_credentials' grant type.")
        if not any(hmac.compare_digest(secret, s) for s in app.get("secrets", [])):
            raise aad_error(401, "invalid_client", "AADSTS7000215", "Invalid client secret provided. Ensure the "
                            "secret being sent in the request is the client secret value, not the client secret ID, "
                            "for a secret added to app '%s'." % app["appId"])
        res, perm = resource_of(scopes[0])
        if len(scopes) != 1 or perm != ".default":
            raise aad_error(400, "invalid_scope", "AADSTS1002012", "The provided value for scope %s is not valid. "
                            "Client credential flows must have a scope value with /.default suffixed to the resource "
                            "identifier (application ID URI)." % " ".join(scopes))
        if res is None:
            raise aad_error(400, "invalid_resource", "AADSTS500011", "The resource principal named %s was not found "
                            "in the tenant named %s." % (scopes[0][:-len("/.default")], tenant["id"]))
        claims.update(aud=res["uri"], oid=app_sp_id(app), sub=app_sp_id(app), idtyp="app",
                      roles=[r for r in app.get("roles", []) if r in res["appRoles"]])
    elif grant == "password":
        user = next((u for u in admins if u["userPrincipalName"].lower() == form.get("username", "").lower()
                     and find_tenant(tenants, u["tenant"]) is tenant), None)
        if user is None:
            raise aad_error(400, "invalid_grant", "AADSTS50034", "The user account {EUII Hidden} does not exist "
                            "in the %s directory. To sign into this application, the account must be added to the "
                            "directory." % tenant["id"])
        if not hmac.compare_digest(form.get("password", ""), user["password"]):
            raise aad_error(400, "invalid_grant", "AADSTS50126", "Error validating credentials due to invalid "
                            "username or password.")
        perms = [resource_of(s) for s in scopes if s not in ("openid", "profile", "offline_access", "email")]
        res = perms[0][0] if perms else RESOURCES[0]
        if res is None:
            raise aad_error(400, "invalid_resource", "AADSTS500011", "The resource principal named %s was not found "
                            "in the tenant named %s." % (perms[0][1], tenant["id"]))
        claims.update(aud=res["uri"], oid=sid("user", user["userPrincipalName"]), upn=user["userPrincipalName"],
                      name=user.get("displayName", user["userPrincipalName"]), idtyp="user",
                      scp=" ".join(p for r, p in perms if r is res and p != ".default") or "User.Read",
                      wids=["62e90394-69f5-4237-9190-012177145e10"])  # Global Administrator
    else:
        raise aad_error(400, "unsupported_grant_type", "AADSTS70003", "The app requested an unsupported grant "
                        "type '%s'." % grant)
    body = {"token_type": "Bearer", "expires_in": 3599, "ext_expires_in": 3599, "access_token": make_token(claims)}
    if grant == "password":
        body["scope"] = claims["scp"]
    return 200, body


# ---------------------------------------------------------------- graph.microsoft.com

def caller(headers):
    auth = headers.get("Authorization", "")
    if not auth.lower().startswith("bearer ") or not auth[7:].strip():
        raise graph_error(401, "InvalidAuthenticationToken", "Access token is empty.")
    claims = read_token(auth[7:].strip())
    if claims is None:
        raise graph_error(401, "InvalidAuthenticationToken", "Access token validation failure. Invalid signature.")
    if claims.get("aud") not in ("https://graph.microsoft.com", "00000003-0000-0000-c000-000000000000"):
        raise graph_error(401, "InvalidAuthenticationToken", "Access token validation failure. Invalid audience.")
    if claims["exp"] < now():
        raise graph_error(401, "InvalidAuthenticationToken", "Lifetime validation failed, the token is expired.")
    return claims


def require(claims, *roles):
    """App-only callers need one of the roles; delegated callers are the tenant's administrators."""
    if claims.get("idtyp") == "user" or set(roles) & set(claims.get("roles", [])):
        return
    raise graph_error(403, "Authorization_RequestDenied", "Insufficient privileges to complete the operation.")


def selected(obj, query):
    sel = [s for s in ",".join(query.get("$select", [])).split(",") if s]
    return {k: v for k, v in obj.items() if not sel or k in sel}


def list_users(claims, query):
    require(claims, "User.Read.All", "User.ReadWrite.All", "Directory.Read.All", "Directory.ReadWrite.All")
    try:
        top = int(query.get("$top", ["100"])[0])
        tok = query.get("$skiptoken", ["MA"])[0]
        skip = int(base64.urlsafe_b64decode(tok + "=" * (-len(tok) % 4)).decode())
    except ValueError:
        raise graph_error(400, "Request_BadRequest", "Invalid value for $top or $skiptoken.")
    if not 1 <= top <= 999:
        raise graph_error(400, "Request_UnsupportedQuery", "Invalid page size specified: '%d'. Must be between 1 and 999 inclusive." % top)
    users = mailboxes()
    page = [selected(u, query) for u in users[skip:skip + top]]
    sel = ",".join(query.get("$select", []))
    body = {"@odata.context": "https://graph.microsoft.com/v1.0/$metadata#users" + ("(%s)" % sel if sel else ""),
            "value": page}
    if skip + top < len(users):
        q = {k: v[0] for k, v in query.items() if k in ("$select",)}
        q.update({"$top": str(top), "$skiptoken": b64u(str(skip + top).encode())})
        body["@odata.nextLink"] = "https://graph.microsoft.com/v1.0/users?" + urlencode(q, safe="$,")
    return 200, body


def me(claims, query):
    if claims.get("idtyp") != "user":
        raise graph_error(400, "BadRequest", "/me request is only valid with delegated authentication flow.")
    upn = claims["upn"]
    box = next((u for u in mailboxes() if u["mail"].lower() == upn.lower()), None)
    user = {"id": claims["oid"], "displayName": claims.get("name", upn), "userPrincipalName": upn,
            "mail": box["mail"] if box else None}
    return 200, selected(user, query)


def organization(claims, query):
    tenant = find_tenant(config()[0], claims["tid"])
    org = {"id": tenant["id"], "displayName": tenant.get("displayName", tenant["id"]),
           "verifiedDomains": [{"name": tenant.get("domain", ""), "isDefault": True, "isInitial": True}]}
    return 200, {"@odata.context": "https://graph.microsoft.com/v1.0/$metadata#organization",
                 "value": [selected(org, query)]}


def iso(dt):
    return dt.strftime("%Y-%m-%dT%H:%M:%SZ")


def create_application(claims, body):
    require(claims, "Application.ReadWrite.All")
    if not body.get("displayName"):
        raise graph_error(400, "Request_BadRequest", "Property 'displayName' is required.")
    with LOCK:
        reg = config()[3]
        app = {"id": str(uuid.uuid4()), "appId": str(uuid.uuid4()), "tenant": claims["tid"],
               "displayName": body["displayName"], "signInAudience": body.get("signInAudience", "AzureADMyOrg"),
               "createdDateTime": iso(datetime.now(timezone.utc)),
               "requiredResourceAccess": body.get("requiredResourceAccess", []),
               "passwordCredentials": [], "secrets": [], "roles": []}
        reg["apps"].append(app)
        save_registered(reg)
    return 201, public_app(app)


def public_app(app):
    return {k: v for k, v in app.items() if k not in ("secrets", "roles", "tenant", "servicePrincipalId")}


def add_password(claims, app_id, body):
    require(claims, "Application.ReadWrite.All")
    cred = body.get("passwordCredential") or {}
    with LOCK:
        reg = config()[3]
        app = next((a for a in reg["apps"] if a["id"] == app_id and a["tenant"] == claims["tid"]), None)
        if app is None:
            raise graph_error(404, "Request_ResourceNotFound", "Resource '%s' does not exist or one of its queried "
                              "reference-property objects are not present." % app_id)
        alphabet = string.ascii_letters + string.digits + "~_.-"
        key_id = str(uuid.uuid4())
        text = "".join(secrets.choice(alphabet) for _ in range(3)) + "8Q~" + \
            "".join(secrets.choice(alphabet) for _ in range(34))
        start = datetime.now(timezone.utc)
        out = {"customKeyIdentifier": None, "displayName": cred.get("displayName"),
               "endDateTime": cred.get("endDateTime") or iso(start + timedelta(days=730)),
               "hint": text[:3], "keyId": key_id, "secretText": text, "startDateTime": iso(start)}
        app["secrets"].append(text)
        app["passwordCredentials"].append({k: v for k, v in out.items() if k != "secretText"} | {"secretText": None})
        save_registered(reg)
    return 200, dict(out, **{"@odata.context": "https://graph.microsoft.com/v1.0/$metadata#microsoft.graph.passwordCredential"})


def all_service_principals(tenant):
    tenants, apps, _, _ = config()
    sps = [resource_sp(r) for r in RESOURCES]
    for a in apps:  # an app of apps.json has its service principal; one made through Graph once it is created
        t = find_tenant(tenants, a["tenant"])
        if t and t["id"] == tenant and (a.get("servicePrincipalId") or "id" not in a):
            sps.append({"id": app_sp_id(a), "appId": a["appId"], "displayName": a.get("displayName", ""),
                        "servicePrincipalNames": [a["appId"]], "appRoles": []})
    return sps


def list_service_principals(claims, query):
    require(claims, "Application.Read.All", "Application.ReadWrite.All", "Directory.Read.All")
    flt = query.get("$filter", [""])[0].strip()
    sps = all_service_principals(claims["tid"])
    if flt:
        field, op, value = (flt.split(" ", 2) + ["", ""])[:3]
        if field != "appId" or op != "eq" or not (value.startswith("'") and value.endswith("'")):
            raise graph_error(400, "Request_UnsupportedQuery", "Unsupported query: '%s'." % flt)
        sps = [s for s in sps if s["appId"].lower() == value[1:-1].lower()]
    return 200, {"@odata.context": "https://graph.microsoft.com/v1.0/$metadata#servicePrincipals",
                 "value": [selected(s, query) for s in sps]}


def create_service_principal(claims, body):
    require(claims, "Application.ReadWrite.All")
    with LOCK:
        reg = config()[3]
        app = next((a for a in reg["apps"] if a["appId"] == body.get("appId") and a["tenant"] == claims["tid"]), None)
        if app is None:
            raise graph_error(400, "Request_BadRequest", "The appId '%s' of the service principal does not "
                              "reference a valid application object." % body.get("appId"))
        if app.get("servicePrincipalId"):
            raise graph_error(409, "Request_MultipleObjectsWithSameKeyValue", "The service principal cannot be "
                              "created, updated, or restored because the service principal name %s is already in use." % app["appId"])
        app["servicePrincipalId"] = str(uuid.uuid4())
        save_registered(reg)
    return 201, {"id": app["servicePrincipalId"], "appId": app["appId"], "displayName": app["displayName"],
                 "servicePrincipalNames": [app["appId"]], "appRoles": [], "accountEnabled": True}


def assign_app_role(claims, resource_id, body):
    require(claims, "AppRoleAssignment.ReadWrite.All")
    res = next((r for r in RESOURCES if resource_sp(r)["id"] == resource_id), None)
    if res is None or body.get("resourceId") != resource_id:
        raise graph_error(404, "Request_ResourceNotFound", "Resource '%s' does not exist or one of its queried "
                          "reference-property objects are not present." % resource_id)
    role = next((v for v, rid in res["appRoles"].items() if rid == body.get("appRoleId")), None)
    if role is None:
        raise graph_error(400, "Request_BadRequest", "Permission being assigned was not found on application '%s'." % res["appId"])
    with LOCK:
        reg = config()[3]
        app = next((a for a in reg["apps"] if a.get("servicePrincipalId") == body.get("principalId")), None)
        if app is None:
            raise graph_error(400, "Request_BadRequest", "Not a valid reference update.")
        if role not in app["roles"]:
            app["roles"].append(role)
        save_registered(reg)
    return 201, {"id": b64u(uuid.uuid4().bytes), "appRoleId": body["appRoleId"], "principalId": body["principalId"],
                 "principalType": "ServicePrincipal", "principalDisplayName": app["displayName"],
                 "resourceId": resource_id, "resourceDisplayName": res["displayName"],
                 "createdDateTime": iso(datetime.now(timezone.utc))}


# ---------------------------------------------------------------- HTTP

class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def send_json(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.send_header("Cache-Control", "no-store, no-cache")
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        n = int(self.headers.get("Content-Length") or 0)
        return self.rfile.read(n).decode("utf-8") if n else ""

    def route(self, method):
        host = (self.headers.get("Host") or "").split(":")[0].lower()
        url = urlsplit(self.path)
        query = parse_qs(url.query)
        parts = [p for p in url.path.split("/") if p]
        if host == LOGIN:
            if method == "GET" and parts[-2:] == ["discovery", "instance"]:
                return instance_discovery(query)
            if method == "GET" and len(parts) == 4 and parts[1:] == ["v2.0", ".well-known", "openid-configuration"]:
                return openid_configuration(parts[0])
            if method == "GET" and len(parts) == 4 and parts[1:] == ["discovery", "v2.0", "keys"]:
                return 200, {"keys": []}  # tokens are HMAC-signed with the state folder's key (README)
            if method == "POST" and len(parts) == 4 and parts[1:] == ["oauth2", "v2.0", "token"]:
                form = {k: v[0] for k, v in parse_qs(self.body(), keep_blank_values=True).items()}
                return token(parts[0], form)
            raise aad_error(404, "invalid_request", "AADSTS90010", "The request is not supported by this stand-in.")
        if host == GRAPH:
            if not parts or parts[0] != "v1.0":
                raise graph_error(400, "BadRequest", "Invalid version.")
            claims = caller(self.headers)
            parts = parts[1:]
            body = json.loads(self.body() or "{}") if method == "POST" else None
            if method == "GET" and parts == ["users"]:
                return list_users(claims, query)
            if method == "GET" and parts == ["me"]:
                return me(claims, query)
            if method == "GET" and parts == ["organization"]:
                return organization(claims, query)
            if method == "POST" and parts == ["applications"]:
                return create_application(claims, body)
            if method == "POST" and len(parts) == 3 and parts[0] == "applications" and parts[2] == "addPassword":
                return add_password(claims, parts[1], body)
            if method == "GET" and parts == ["servicePrincipals"]:
                return list_service_principals(claims, query)
            if method == "POST" and parts == ["servicePrincipals"]:
                return create_service_principal(claims, body)
            if method == "POST" and len(parts) == 3 and parts[0] == "servicePrincipals" and parts[2] == "appRoleAssignedTo":
                return assign_app_role(claims, parts[1], body)
            raise graph_error(400, "BadRequest", "Resource not found for the segment '%s'." % (parts[0] if parts else ""))
        raise Refused(421, {"error": "misdirected_request", "error_description": "Unknown host %s" % host})

    def handle_one(self, method):
        try:
            status, body = self.route(method)
        except Refused as r:
            status, body = r.status, r.body
        except Exception as e:  # a malformed request; answer it rather than drop the connection
            status, body = 400, {"error": {"code": "BadRequest", "message": "%s: %s" % (type(e).__name__, e)}}
        self.send_json(status, body)

    def do_GET(self):
        self.handle_one("GET")

    def do_POST(self):
        self.handle_one("POST")

    def log_message(self, fmt, *args):
        sys.stderr.write("%s %s %s\n" % (datetime.now().strftime("%H:%M:%S"), self.headers.get("Host", "") if hasattr(self, "headers") and self.headers else "", fmt % args))


def main():
    port = int(os.environ.get("M365_SIGNIN_PORT", "443"))
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(os.path.join(STATE, "server.crt"), os.path.join(STATE, "server.key"))
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    server.socket = ctx.wrap_socket(server.socket, server_side=True)
    signing_key()
    sys.stderr.write("M365 sign-in stand-in on https://127.0.0.1:%d (apps %s, state %s, mailboxes %s)\n"
                     % (port, APPS_FILE, STATE, mailbox_root()))
    server.serve_forever()


if __name__ == "__main__":
    main()
