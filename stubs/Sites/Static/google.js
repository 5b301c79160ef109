/* Stands in for Google's page scripts: the sign-in steps (identifier, password) on accounts.google.com and the
   Maps place page moving its URL to the place's coordinates. */
(() => {
  const $ = s => document.querySelector(s), data = document.body.dataset;
  const say = text => { $('div[aria-live=assertive]').textContent = text; };
  const step = (input, button, next) => {
    button.addEventListener('click', next);
    input.addEventListener('keydown', e => { if (e.key === 'Enter') { e.preventDefault(); next(); } });
  };
  const id = $('#identifierId');
  if (id) step(id, $('#identifierNext button'), () => {
    const email = id.value.trim();
    if (!/^[^@\s]+@[^@\s]+$/.test(email)) return say('Enter a valid email');
    location.href = '/v3/signin/challenge/pwd?continue=' + encodeURIComponent(data.continue) + '&identifier=' + encodeURIComponent(email);
  });
  const pwd = $('input[name=Passwd]');
  if (pwd) step(pwd, $('#passwordNext button'), async () => {
    if (!pwd.value) return say('Enter a password');
    const r = await (await fetch('/v3/signin/_/pwd', { method: 'POST', body: new URLSearchParams({ identifier: data.identifier, Passwd: pwd.value, continue: data.continue }) })).json();
    if (r.error) return say(r.error);
    location.href = r.continue;
  });
  if (data.place) history.replaceState(null, '', data.place);
})();
