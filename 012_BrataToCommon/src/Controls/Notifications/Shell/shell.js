// The notifications page. The host sends the payload {client, version, notices, unseenIds,
// canDismiss} as a web message after "ready", or inlines it as <script id="qn-payload">.
(function () {
  var host = window.chrome && window.chrome.webview;
  var shownIds = [];

  function render(payload) {
    var list = document.getElementById("notices");
    list.innerHTML = "";
    var unseen = payload.unseenIds || [];
    (payload.notices || []).forEach(function (notice) {
      var article = document.createElement("article");
      if (unseen.indexOf(notice.id) >= 0) article.className = "unseen";
      var title = document.createElement("h2");
      title.textContent = notice.title || "";
      article.appendChild(title);
      if (notice.date) {
        var time = document.createElement("time");
        time.textContent = new Date(notice.date).toLocaleDateString();
        article.appendChild(time);
      }
      var body = document.createElement("div");
      body.innerHTML = notice.body || "";
      article.appendChild(body);
      list.appendChild(article);
      shownIds.push(notice.id);
    });
    document.getElementById("dismiss").className = payload.canDismiss ? "" : "hidden";
  }

  window.qnRequestClose = function () {
    var message = {
      type: "close",
      dontShowAgain: document.getElementById("dontShowAgain").checked,
      shownIds: shownIds
    };
    if (host) host.postMessage(message); else window.close();
  };

  // The inline payload follows this script in the page, so the start waits for the whole page.
  document.addEventListener("DOMContentLoaded", function () {
    document.getElementById("close").addEventListener("click", window.qnRequestClose);

    var inline = document.getElementById("qn-payload");
    if (inline) {
      render(JSON.parse(inline.textContent));
    } else if (host) {
      host.addEventListener("message", function (event) { render(event.data); });
      host.postMessage({ type: "ready" });
    }
  });
})();
