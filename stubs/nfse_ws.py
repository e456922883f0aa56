"""Stand-in for the municipal NFS-e web service (ABRASF 2.02, SOAP 1.1); keeps its NFS-e in memory. Args: PORT"""
import datetime, random, sys, xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, HTTPServer

NS = 'http://www.abrasf.org.br/nfse.xsd'
N = {'n': NS, 'ds': 'http://www.w3.org/2000/09/xmldsig#'}
notas, rpss = {}, set()
agora = lambda: datetime.datetime.now().isoformat(timespec='seconds')
erro = lambda mensagem: ('<ListaMensagemRetorno><MensagemRetorno><Codigo>E1</Codigo><Mensagem>%s</Mensagem>'
                         '<Correcao>Revise o pedido</Correcao></MensagemRetorno></ListaMensagemRetorno>' % mensagem)


def GerarNfse(dados):
    declaracao = dados.find('.//n:InfDeclaracaoPrestacaoServico', N)
    chave = tuple(declaracao.findtext(c, '', N) for c in ('n:Prestador/n:CpfCnpj/*', './/n:Numero', './/n:Serie'))
    if dados.find('.//ds:Signature', N) is None or chave in rpss:
        return erro('RPS não assinado ou repetido')
    rpss.add(chave)
    numero = '%d%011d' % (datetime.date.today().year, len(notas) + 1)
    notas[numero] = dict(prestador=chave[0], cancelada='', nfse='<Nfse><InfNfse><Numero>%s</Numero><CodigoVerificacao>%08X</CodigoVerificacao>'
                         '<DataEmissao>%s</DataEmissao><DeclaracaoPrestacaoServico>%s</DeclaracaoPrestacaoServico></InfNfse></Nfse>'
                         % (numero, random.getrandbits(32), agora(), ET.tostring(declaracao, 'unicode')))
    return '<ListaNfse><CompNfse>%s</CompNfse></ListaNfse>' % notas[numero]['nfse']


def CancelarNfse(dados):
    nota = notas.get(dados.findtext('.//n:Numero', '', N))
    if not nota or nota['cancelada']:
        return erro('NFS-e não encontrada ou já cancelada')
    nota['cancelada'] = '<NfseCancelamento><Confirmacao><DataHora>%s</DataHora></Confirmacao></NfseCancelamento>' % agora()
    return '<RetCancelamento>%s</RetCancelamento>' % nota['cancelada']


def ConsultarNfseFaixa(dados):
    prestador = dados.findtext('.//n:CpfCnpj/*', '', N)
    inicial, final = (int(dados.findtext('.//n:NumeroNfse' + c, '0', N)) for c in ('Inicial', 'Final'))
    achadas = ''.join('<CompNfse>%(nfse)s%(cancelada)s</CompNfse>' % nota for numero, nota in notas.items()
                      if nota['prestador'] == prestador and inicial <= int(numero) <= final)
    return achadas and '<ListaNfse>%s</ListaNfse>' % achadas or erro('Nenhuma NFS-e na faixa')


class Servico(BaseHTTPRequestHandler):
    def do_POST(self):
        pedido = ET.fromstring(self.rfile.read(int(self.headers['Content-Length'])))[0][0]
        operacao = pedido.tag.split('}')[1][:-7]
        resposta = '<%sResposta xmlns="%s">%s</%sResposta>' % (operacao, NS, globals()[operacao](ET.fromstring(pedido[1].text)), operacao)
        self.send_response(200)
        self.end_headers()
        self.wfile.write(('<s:Envelope xmlns:s="http://schemas.xmlsoap.org/soap/envelope/"><s:Body><%sResponse xmlns="http://nfse.abrasf.org.br">'
                          '<outputXML><![CDATA[%s]]></outputXML></%sResponse></s:Body></s:Envelope>' % (operacao, resposta, operacao)).encode())


HTTPServer(('127.0.0.1', int(sys.argv[1])), Servico).serve_forever()
